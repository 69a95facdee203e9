/*
 * Measures text width by briefly setting the TextMesh text and reading the renderer bounds, then
 * restores the original text. Per-character and per-word widths are cached in dict. FitToWidth
 * uses these widths to insert line breaks, splitting on words by default or on single characters
 * when bSeperatedByChar is set.
 */
using UnityEngine;
using System.Collections;

/**
 * Automatically Calculate width and word-wrap the text mesh to fit the max width. Default, we wrap words, not seperate by chracters
 */
public class AutoWrapTextMesh : MonoBehaviour {

	/// <summary>
	/// Cache keyed by both chars and strings; widths are stored as boxed floats.
	/// </summary>
	private Hashtable dict;
	private TextMesh textMesh;
	private Renderer tRenderer;
	public bool bSeperatedByChar;

	void Awake () {
		textMesh = GetComponent<TextMesh> ();

		if (textMesh != null) {
			tRenderer = GetComponent<Renderer> ();
			
			dict = new Hashtable();
			getSpace();
		}
	}
	
	private void getSpace() {
		if (textMesh == null) {
			return;
		}

		string oldText = textMesh.text;
		
		textMesh.text = "a";
		float oneCharWidth = tRenderer.bounds.size.x;
		
		textMesh.text = "a a";
		// The width of "a a" minus two widths of "a" gives the space: for example, 1.3 - 2 * 0.5 =
		// 0.3.
		float spaceWidth = tRenderer.bounds.size.x - 2 * oneCharWidth;

		dict.Add(' ', spaceWidth);
		dict.Add('a', oneCharWidth);

		textMesh.text = oldText;
	}
	
	public float GetTextWidth( string s )
	{
		if (textMesh == null) {
			return 0;
		}
		
		char[] ca = s.ToCharArray();
		float result = 0;
		
		char c;
		
		string oldText = textMesh.text;
		
		for(int i = 0; i < ca.Length; i++)
		{
			c = ca[i];
			
			if (dict.ContainsKey(c))
				result += (float)dict[c];
			else
			{
				// An uncached character is measured alone, and the original text is restored after
				// the loop.
				textMesh.text = string.Empty + c;
				float width = tRenderer.bounds.size.x;
				dict.Add(c, width);
				
				result += width;
			}
		}
		
		textMesh.text = oldText;
		
		return result;
	}
	
	public float width {
		get {
			if (textMesh == null) {
				return 0;
			}
			return GetTextWidth (textMesh.text);
		}
	}
	
	public float height
	{
		get {
			if (tRenderer == null)
			{
				return 0;
			}
			return tRenderer.bounds.size.y;
		}
	}

	private string [] toStringArray(string text) {
		string [] result = null;
		if (text != null) {
			//check seperated by character
			if (bSeperatedByChar) {
				// In character mode newlines are dropped; in word mode they become spaces, so
				// Split treats them as word breaks.
				text = text.Replace("\n", string.Empty);
				char [] cArr = text.ToCharArray();
				int count = 0;

				result = new string [cArr.Length];
				foreach(char c in cArr) {
					result[count ++] = c.ToString();
				}
			}
			else {
				text = text.Replace("\n", " ");
				result = text.Split(' ');
			}
		}
		else {
			Utils.logWarning ("text is null!");
		}

		return result;
	}

	public string FitToWidth(string oldText, float maxWidth) {
		if (textMesh == null) {
			return oldText;
		}

		float curWidth = GetTextWidth(oldText);
		// The text comes back unchanged when it already fits or when maxWidth is zero or negative.
		if (maxWidth > 0 && curWidth > maxWidth) {
			string str = string.Empty;
			
			string [] words = toStringArray (oldText);

			float wordSize = 0;
			float currentSize = 0;
			string word;
			for (int i = 0; i < words.Length; ++ i)
			{
				word = words[i];
				if (dict.ContainsKey (word)) {
					wordSize = (float)dict [word];				
				} else {
					if (bSeperatedByChar) {
						textMesh.text = word;
					}
					else {
						// The word is measured with a leading space, so its width includes the
						// separator placed before it.
						textMesh.text = " " + word;
					}
					wordSize = tRenderer.bounds.size.x;
					dict.Add(word, wordSize);				
				}
				
				currentSize += wordSize;
				if (maxWidth > 0 && currentSize > maxWidth) 
				{
					// When a word overflows the line, the break goes before it and the new line
					// starts at that word's width.
					str += "\n";
					currentSize = wordSize;
				} 
				else
				{
					if (!bSeperatedByChar) {
						str += " ";
					}
				}
				str += word;
			} 
			// The first word gets a leading space from the else branch, so it is removed here.
			if (str.StartsWith(" ")) {
				str = str.Substring(1);
			}
			
			return str;
		} else  {
			return oldText;
		}
	}
}
