/*
 * Shows one received gift request: the sender's name, the reward and the sender's picture.
 * Populate keeps the request for the inbox's accept-all pass and reads the reward from the user's
 * last bundle config. It also downloads the picture, with no limit on concurrent loads. OnDestroy
 * clears the request.
 */
using UnityEngine;
using System.Collections;
using System;

public class FBGiftCell : MonoBehaviour
{
    public tk2dSprite Image;
    public tk2dTextMesh Name;
    public tk2dTextMesh Reward;

    public FBRequest Request { get; private set; }

    public void Populate(FBRequest request, FBUser friend)
    {
        Request = request;

        // A request whose sender is not in the friend list gets a generic name and no picture
        // download.
        var name = friend != null ? friend.Name : "A friend";

        if (Name != null)
        {
            Name.text = name;
        }

        if (Reward != null)
        {
            // Shows the BasicGift count with a leading plus; the inbox's GrantGift grants this
            // same gift for each request.
            Reward.text = "+" + Util.CreditFormat(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count);
        }

        if (friend != null)
        {
            var url = friend.ImageUrl;
            // Runs on the shared UnityRunner, so the cell may be destroyed before the download ends.
            UnityRunner.Instance.StartCoroutine(LoadProfilePic(url, (Texture2D t) =>
            {
                if (t == null)
                {
                    Debug.LogError("Bad texture from profile pic");
                    return;
                }

                // Drops the texture if the sprite is gone by the time the download finishes.
                if (Image == null)
                {
                    return;
                }

                Renderer renderer = Image.gameObject.GetComponent<Renderer>();
                renderer.material.mainTexture = t;

                MeshFilter mesh = Image.gameObject.GetComponent<MeshFilter>();
                Vector2[] uv = mesh.sharedMesh.uv;

                uv[0] = new Vector2(0, 0);
                uv[1] = new Vector2(1, 0);
                uv[2] = new Vector2(0, 1);
                uv[3] = new Vector2(1, 1);

                mesh.sharedMesh.uv = uv;
            }));
        }
    }
    
    /// <summary>
    /// A cleared Request makes the inbox's accept-all loop skip this cell.
    /// </summary>
    public void Dispose()
    {
        Request = null;
    }

    void OnDestroy()
    {
        Dispose();
    }

    // Load profile pic
    private IEnumerator LoadProfilePic(string url, Action<Texture2D> callback)
    {
        using (WWW www = new WWW(url))
        {

            yield return www;

            if (callback != null)
            {
                callback(www.texture);
            }
        }
    }
}
