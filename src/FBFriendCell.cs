/*
 * Shows one friend's name and profile picture in a selectable list cell, and keeps the user and a
 * gift-sending callback for the owning list. Populate sets the name and then starts a picture
 * download on the shared UnityRunner. LoadProfilePic limits downloads across every cell through a
 * static set of pending URLs, and the callback maps the finished texture onto the cell's sprite.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FBFriendCell : MonoBehaviour
{
    /// <summary>
    /// Cap on downloads in flight across all cells; LoadProfilePic waits while the pending set
    /// holds this many.
    /// </summary>
    private const int MaxLoadRequests = 6;

    public tk2dSprite Image;
    public tk2dTextMesh Name;
    public tk2dUIToggleButton Checkbox;

    /// <summary>
    /// Static, so every cell shares it. It holds distinct URLs, so two cells loading the same URL
    /// take a single slot.
    /// </summary>
    private static HashSet<string> PendingProfilePictures = new HashSet<string>();

    public System.Action SendGiftCallback { get; set; }
    public FBUser User { get; set; }

	void Start()
    {
	}

    public bool IsChecked()
    {
        // A cell without a checkbox counts as unchecked.
        if (Checkbox == null)
        {
            return false;
        }

        return Checkbox.IsOn;
    }

    public void Populate(FBUser user, System.Action sendGiftCallback)
    {
        if (Name != null && !string.IsNullOrEmpty(user.Name))
        {
            Name.text = user.Name;
        }

        UnityRunner.Instance.StartCoroutine(LoadProfilePic(user.ImageUrl, (Texture2D t) =>
        {
            if (t == null)
            {
                Debug.LogError("Bad texture from profile pic");
                return;
            }

			//Checking null value beforehand to avoid NullReferenceException
			if ( Image == null || Image.gameObject == null ) 
			{
				return;
			}

            // Sets the UVs to the texture's four corners so the whole picture shows. This assumes
            // the mesh's first four vertices run bottom-left, bottom-right, top-left, top-right,
            // and the change is written to sharedMesh.
            Renderer renderer = Image.gameObject.GetComponent<Renderer>();
            renderer.material.mainTexture = t;
            MeshFilter mesh = Image.gameObject.GetComponent<MeshFilter>();
            Vector2[] uv = mesh.sharedMesh.uv;
            uv[0] = new Vector2(0f, 0f);
            uv[1] = new Vector2(1f, 0f);
            uv[2] = new Vector2(0f, 1f);
            uv[3] = new Vector2(1f, 1f);
            mesh.sharedMesh.uv = uv;
            
        }));

        User = user;
        SendGiftCallback = sendGiftCallback;
    }

    public void SendGift()
    {
        if (SendGiftCallback != null)
        {
            SendGiftCallback();
        }
    }

    // Load profile pic, taking care to not have too many pending requests at once
    private IEnumerator LoadProfilePic(string url, Action<Texture2D> callback)
    {
        // Polls once per frame until fewer than MaxLoadRequests downloads are pending.
        while (PendingProfilePictures.Count >= MaxLoadRequests)
        {
            yield return null;
        }

        PendingProfilePictures.Add(url);
        using (WWW www = new WWW(url))
        {

            yield return www;

            if (callback != null)
            {
                callback(www.texture);
            }
        }

        // The slot is freed after the callback returns, including when the texture was null.
        PendingProfilePictures.Remove(url);
    }
}
