/*
 * Reads chapter and node definitions from an XML resource, bakes them into a two-row gradient
 * texture and draws it as a bar along the bottom of the screen. Start must call processXmlData
 * before buildTimelineTexture, because the texture needs the chapter widths and node positions the
 * parse produces. Update ends the timed animation 2.5 s after startAnimation and clamps
 * currentChapter to the loaded chapter count.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using TMPro;

public class TimelineUIArchive : MonoBehaviour
{
	public string uiDefinitionFile = "ui";
	public Shader timelineShader;
	public bool showDetail;
	[Range(1, 6)] public int currentChapter = 1;
	[Range(1, 128)] public int marginHorizontal = 16;
	[Range(1, 128)] public int marginBottom = 16;
	[Range(1, 128)] public int height = 32;
	[Range(0, 1)] public float currentProgress;
	public bool drawHotspot;

	/// <summary>
	/// width is in timeline units of 64 texels each; accumulation is the summed width of all
	/// earlier chapters.
	/// </summary>
	protected struct Chapter
	{
		public string name;
		public float width;
		public float accumulation;
		public Color color;
		public List<Node> nodes;
	}

	/// <summary>
	/// position is a fraction of the chapter width measured from the previous node, not from the
	/// chapter start; accumulation is the node's absolute timeline position.
	/// </summary>
	protected struct Node
	{
		public string name;
		public float position;
		public float accumulation;
		public Color color;
	}

	protected float mTime;
	protected bool mAnimating = true;
	protected bool mLastType = true;
	protected float totalTimelineWidth = 10f;
	protected Material mMat;
	protected int mMaxChapter;

	protected Texture2D mTex;
	protected Vector4 mZoomedSize, mFullSize, mCurrSize;
	protected Vector4 mProgress;
	/// <summary>
	/// Absolute positions of the first four nodes across all chapters, -1 where there is no node;
	/// buildTimelineTexture divides every slot, -1 included, by the total width.
	/// </summary>
	protected Vector4 mNodes;

	protected List<Chapter> mChapters;

	public bool isAnimationDone()
	{
		return !mAnimating;
	}

	/// <summary>
	/// Restarts the 2.5 s window that Update waits out before isAnimationDone returns true.
	/// </summary>
	public void startAnimation()
	{
		mTime = Time.time;
		mAnimating = true;
		mLastType = true;
	}

	/// <summary>
	/// Texture width is 64 texels per width unit, in 2 identical rows; e.g. chapters of widths 2
	/// and 1.5 give w = 3.5 and 224 texels.
	/// </summary>
	void buildTimelineTexture()
	{
		// create texture
		float w = 0f;

		foreach (var v in mChapters)
		{
			w += v.width;
		}

		totalTimelineWidth = w;
		int textureWidth = (int)Mathf.Floor(64 * w);
		mTex = new Texture2D(textureWidth, 2, TextureFormat.RGB24, false);

		mNodes.x /= totalTimelineWidth;
		mNodes.y /= totalTimelineWidth;
		mNodes.z /= totalTimelineWidth;
		mNodes.w /= totalTimelineWidth;

		// color data
		Color[] cdata = new Color[textureWidth * 2];

		int acc = 0;

		for (int i=0; i<mChapters.Count; ++i)
		{
			Chapter chap = mChapters[i];
			int end = acc;
			Color start = chap.color, s = chap.color;

			// Without nodes a chapter fades from its own colour to the next chapter's, while the
			// last chapter stays a single colour.
			if (i < mChapters.Count - 1)
			{
				// s node color is interpolated when in spans

				s = mChapters[i + 1].color;
			}

			// Right edge of the chapter in texels, rounded up and capped at the texture width.
			end = (int)Mathf.Min(textureWidth, Mathf.Ceil(acc + chap.width * 64f));

			if (chap.nodes == null)
			{
				// no node, directly interpolate

				for (int j=acc; j<end; ++j)
				{
					float ratio = (float)(j - acc) / (end - acc);
					Color color = Color.Lerp(start, s, ratio);
					cdata[j] = color;
					cdata[j + textureWidth] = color;
				}
			}
			else
			{
				// interpolate for nodes

				foreach (var node in chap.nodes)
				{
					// Each node segment fades from the previous colour, the chapter colour first,
					// to the node's colour and starts where the previous segment ended.
					s = node.color;

					int ne = (int)Mathf.Min(textureWidth, Mathf.Ceil(acc + node.position * chap.width * 64f));

					// interpolate nodes
					for (int j=acc; j<ne; ++j)
					{
						float ratio = (float)(j - acc) / (ne - acc);
						Color color = Color.Lerp(start, s, ratio);
						cdata[j] = color;
						cdata[j + textureWidth] = color;
					}

					acc = ne;
					start = s;
				}
			}

			// The next chapter starts at this chapter's computed edge, wherever its nodes ended.
			acc = end;
		}

		mTex.SetPixels(cdata);
		mTex.Apply();
	}

	/// <summary>
	/// Each chapter element needs name, width and color children and may hold node children with a
	/// name attribute plus position and color elements; a missing element throws. Numbers parse
	/// with the invariant culture, so "1.5" reads the same under any locale.
	/// </summary>
	void processXmlData()
	{
		// read and build data from xml
		TextAsset textAsset = (TextAsset)Resources.Load(uiDefinitionFile, typeof(TextAsset));
		var xmldoc = new XmlDocument();
		// A null resolver stops the parser from loading external resources the document refers to.
		xmldoc.XmlResolver = null;
		xmldoc.LoadXml(textAsset.text);

		// process chapters
		XmlNodeList chapters = xmldoc.SelectNodes("//chapter");
		mChapters = new List<Chapter>();
		float acc = 0;
		int maxNode = 0;
		mNodes = new Vector4(-1,-1,-1,-1);

		foreach (XmlNode chapNode in chapters)
		{
			Chapter chap;
			chap = new Chapter();
			chap.name = chapNode["name"].InnerText;
			chap.width = float.Parse(chapNode["width"].InnerText, CultureInfo.InvariantCulture);
			chap.color = new Color();
			chap.accumulation = acc;
			ColorUtility.TryParseHtmlString(chapNode["color"].InnerText, out chap.color);

			XmlNodeList nodes = chapNode.SelectNodes("node");

			if (nodes.Count > 0)
			{
				float nacc = acc;
				chap.nodes = new List<Node>();

				foreach (XmlNode nodeNode in nodes)
				{
					Node node;
					node = new Node();
					node.name = nodeNode.Attributes["name"].Value;
					node.position = float.Parse(nodeNode["position"].InnerText, CultureInfo.InvariantCulture);
					node.accumulation = nacc + node.position * chap.width;
					nacc = node.accumulation;
					node.color = new Color();
					ColorUtility.TryParseHtmlString(nodeNode["color"].InnerText, out node.color);

					// Only the first four nodes of the whole timeline are stored, one per
					// component of mNodes.
					if (maxNode < 4)
					{
						mNodes[maxNode++] = node.accumulation;
					}

					chap.nodes.Add(node);
				}
			}

			acc = chap.accumulation + chap.width;
			mChapters.Add(chap);
		}
	}

#region MonoBehaviour

	void Start()
	{
		processXmlData();
		buildTimelineTexture();

		// find shader
		if (!timelineShader)
		{
			timelineShader = Shader.Find("UI/timeline");
		}

		mMat = new Material(timelineShader);
		mMat.mainTexture = mTex;

		// initialize rect
		float x = -1f + 2f * marginHorizontal / Screen.width;
		// Converts pixel margins into a -1..1 screen rectangle; e.g. at 1920 px wide with 16 px
		// margins, x = -1 + 32/1920 ≈ -0.983 and width = 2·1888/1920 ≈ 1.967.
		float y = 1f - 2f * marginBottom / Screen.height;
		float width = 2f * (Screen.width - 2 * marginHorizontal) / Screen.width;
		float fullWidth = 2f * totalTimelineWidth;
		float h = 2f * height / Screen.height;
		mZoomedSize = new Vector4(x, -y, width, h);
		mFullSize = new Vector4(x, -y, fullWidth, h);
		// showDetail picks the full-length rectangle, 2 per width unit, over the one fitted
		// between the margins.
		mCurrSize = showDetail ? mFullSize : mZoomedSize;
		mProgress = Vector4.zero;
	}

	void Update()
	{
		// check if last typing animation is completed
		if (mLastType && Time.time - mTime > 2.5f)
		{
			mAnimating = false;
			mLastType = false;
		}

		// update chapter number
		currentChapter = Mathf.Max(1, Mathf.Min(currentChapter, mChapters.Count));
	}

	void OnGUI()
	{
		// GUI space has y growing downward, so the bar sits marginBottom pixels above the bottom
		// edge and is stretched between the margins whatever the total timeline width.
		GUI.DrawTexture(new Rect(marginHorizontal, Screen.height - marginBottom - height,
			Screen.width - 2 * marginHorizontal,
			height), mTex);
	}
#endregion
}
