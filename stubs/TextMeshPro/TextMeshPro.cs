// Stand-in for TextMeshPro (TMPro): text components holding their text, with the links of their <link="id"> tags.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class TMP_Text : MonoBehaviour
	{
		[SerializeField] protected string m_text = "";
		string parsedText;
		TMP_TextInfo info;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public TMP_TextInfo textInfo
		{
			get
			{
				if (info == null || parsedText != m_text)
				{
					parsedText = m_text;
					info = new TMP_TextInfo(m_text ?? "");
				}
				return info;
			}
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class TMP_TextInfo
	{
		/// <summary>Visible characters: the text without its tags.</summary>
		public int characterCount;
		public int linkCount;
		public TMP_LinkInfo[] linkInfo;

		internal TMP_TextInfo(string text)
		{
			var links = new List<TMP_LinkInfo>();
			string id = null;
			int first = 0;
			for (int i = 0; i < text.Length; i++)
			{
				int close = text[i] == '<' ? text.IndexOf('>', i) : -1;
				if (close < 0)
				{
					characterCount++;
					continue;
				}
				string tag = text.Substring(i + 1, close - i - 1);
				if (tag.StartsWith("link="))
				{
					id = tag.Substring(5).Trim('"', '\'');
					first = characterCount;
				}
				else if (tag == "/link" && id != null)
				{
					links.Add(new TMP_LinkInfo { id = id, linkTextfirstCharacterIndex = first, linkTextLength = characterCount - first });
					id = null;
				}
				i = close;
			}
			linkInfo = links.ToArray();
			linkCount = linkInfo.Length;
		}
	}

	public struct TMP_LinkInfo
	{
		internal string id;
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;

		public string GetLinkID()
		{
			return id;
		}
	}

	public static class TMP_TextUtilities
	{
		/// <summary>
		/// Index of the link under the point, else -1. The text's rect (screen pixels on an overlay canvas, else world
		/// units seen by the camera) is split into equal columns, one per visible character, in a single row.
		/// </summary>
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			if (camera != null)
			{
				position = camera.ScreenToWorldPoint(position);
			}
			RectTransform box = text.rectTransform;
			TMP_TextInfo info = text.textInfo;
			Vector3 origin = box.position;
			Vector3 scale = box.lossyScale;
			float x = (position.x - origin.x) / (box.rect.width * scale.x) + box.pivot.x;
			float y = (position.y - origin.y) / (box.rect.height * scale.y) + box.pivot.y;
			if (!(x >= 0 && x < 1 && y >= 0 && y <= 1))
			{
				return -1;
			}
			int index = (int)(x * info.characterCount);
			for (int i = 0; i < info.linkCount; i++)
			{
				TMP_LinkInfo link = info.linkInfo[i];
				if (index >= link.linkTextfirstCharacterIndex && index < link.linkTextfirstCharacterIndex + link.linkTextLength)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
