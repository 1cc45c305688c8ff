// Stand-in for 2D Toolkit (tk2d) text meshes: text, colour and scale; the "mesh" is an estimated box
// (CharWidth per character, LineHeight per line, times scale) rebuilt on Commit or at LateUpdate after a change.
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class tk2dTextMesh : MonoBehaviour
{
	public const float CharWidth = 0.6f;
	public const float LineHeight = 1f;

	public Color color = Color.white;
	public Vector3 scale = Vector3.one;

	string currentText = string.Empty;
	bool needsCommit;

	public string text
	{
		get { return currentText; }
		set
		{
			currentText = value ?? string.Empty;
			needsCommit = true;
		}
	}

	/// <summary>Local bounds of the mesh as last committed.</summary>
	Bounds meshBounds;

	public void Commit()
	{
		meshBounds = GetEstimatedMeshBoundsForString(currentText);
		needsCommit = false;
	}

	/// <summary>Bounds of the string's mesh, anchored lower left at the local origin.</summary>
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		string[] lines = (str ?? string.Empty).Split('\n');
		float width = lines.Max(l => l.Length) * CharWidth * scale.x;
		float height = lines.Length * LineHeight * scale.y;
		return new Bounds(new Vector3(width / 2f, height / 2f, 0f), new Vector3(width, height, 0f));
	}

	void Awake()
	{
		GetComponent<Renderer>().BoundsSource = () => new Bounds(transform.position + meshBounds.center, meshBounds.size);
	}

	void LateUpdate()
	{
		if (needsCommit)
		{
			Commit();
		}
	}
}
