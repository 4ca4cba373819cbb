using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

/// <summary>
/// Reveals the label's text one letter at a time by hiding the rest with a fully transparent color
/// tag, keeping the layout fixed while typing.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class TypingEffectText : MonoBehaviour
{
	public bool IsTyping
	{
		get;
		private set;
	}

	public string Content
	{
		get
		{
			return m_content;
		}

		set
		{
			// Empty strings are stored as null, so setting "" after null counts as unchanged.
			bool hasContent = (value != null && value.Length > 0);
			string content = hasContent ? value : null;
			if (content == m_content)
			{
				//Not updating because the content hasn't changed.
				return;
			}

			// Typing restarts from the first letter of the first part whenever new content is set.
			_Reset(true);

			m_content = content;

			_ParseForTags(m_content);

			// Existing color tags are stripped so the outer transparent color hides the whole text
			// until it is typed.
			m_label.text = hasContent ? ("<color=#00000000>" +
				Regex.Replace(content, @"(\</?\s*color(\=\#((00000000)!|[0-9a-fA-Z]+))?\s*\>)", System.String.Empty) +
				"</color>").Trim() : null;
		}
	}

	private struct Part
	{
		public string TagOpen;
		public string TagClose;
		public string TextMeshProUGUI;

		public override string ToString()
		{
			return TagOpen + TextMeshProUGUI + TagClose;
		}
	}

	[SerializeField]
	[Range(0.001600f, 1.0f)]
	private float m_typingTimeInSeconds = 0.0025f;

	[SerializeField]
	private int m_maxRichTextTagWidth = 20;

	private float m_remainingTypingTimeInSeconds = 0.0f;
	private TextMeshProUGUI m_label;
	private List<Part> m_parts = new List<Part>();
	private string m_content = null;
	private int m_letterIndex = 0;
	private int m_partIndex = 0;

	private void Awake()
	{
		m_label = this.GetComponent<TextMeshProUGUI>();
		m_label.richText = true;
	}

	private void OnEnable()
	{
		if (m_partIndex < m_parts.Count)
		{
			//Typing was interrupted; the label still holds the partially hidden text, so resume it.
			return;
		}

		Content = m_label.text;
	}

	/// <summary>
	/// Advances at most one letter or part per fixed step, so typing speed is bounded by the fixed
	/// timestep.
	/// </summary>
	private void FixedUpdate()
	{
		int numParts = m_parts.Count;
		if (m_partIndex >= numParts)
		{
			//Updates the content in case it contains something that was not
			// parsed correctly, or that the animation is too fast and has been
			// skipped and didn't completed successfully.
			m_label.text = m_content;
			IsTyping = false;
			return;
		}
		else
		{
			IsTyping = true;
		}

		Part part = m_parts[m_partIndex];
		string textMeshProUGUI = part.TextMeshProUGUI;
		int numTextMeshProUGUI = textMeshProUGUI != null ?
			textMeshProUGUI.Length : 0;

		// Parts with no text are skipped without spending a typing tick.
		if (numTextMeshProUGUI == 0)
		{
			//Handles empty UI text
			m_partIndex++;
			return;
		}

		m_remainingTypingTimeInSeconds -= Time.fixedDeltaTime;
		if (m_remainingTypingTimeInSeconds > 0.0f)
		{
			return;
		}

		//Since it's possible for the typing effect to skip a step,
		// do a fast remove up to 0.
		while (m_remainingTypingTimeInSeconds < 0.0f)
		{
			// After a long frame the timer is raised back above zero, so a late step types one
			// letter instead of catching up.
			m_remainingTypingTimeInSeconds += m_typingTimeInSeconds;
		}

		string newText;
		bool isTyping = m_letterIndex < numTextMeshProUGUI;
		if (isTyping)
		{
			// Example: text "Hello" at letter 2 gives "He" shown and "llo" wrapped in the
			// transparent color.
			string prefind = (textMeshProUGUI).Substring(0, m_letterIndex);

			//Set the remaining string invisible by adding a transparent color tag
			// at the beginning.
			string postfind = (textMeshProUGUI).Substring(m_letterIndex);

			newText = part.TagOpen + prefind +
				"<color=#00000000>" + postfind + "</color>" +
				part.TagClose;
		}
		else
		{
			newText = part.TagOpen + textMeshProUGUI + part.TagClose;
		}

		//Append the previous previous part at the beginning, and since it is
		// cumulative, concatenate all of them together in a way that keeps the
		// correct order, in case some of them have different nested rich text
		// tags.
		newText += "<color=#00000000>";
		// Earlier parts are prepended in reverse order so their own tags keep their original
		// sequence.
		for (int i = m_partIndex - 1; i >= 0; --i)
		{
			newText = m_parts[i] + newText;
		}

		//Appends the other non-formatted part in the back.
		//Since all of them are non-formatted, the order doesn't matter.
		string suffixText = System.String.Empty;
		for (int i = m_partIndex + 1; i < numParts; ++i)
		{
			//Removes any color tags from the remaining text
			suffixText += Regex.Replace(m_parts[i].ToString(), @"(\</?\s*color(\=\#((00000000)!|[0-9a-fA-Z]+))?\s*\>)", System.String.Empty);
		}

		newText += suffixText + "</color>";

		m_label.text = newText.Trim();

		if (isTyping)
		{
			//Go to next letter index
			m_letterIndex++;
		}
		else
		{
			//Go to next part index, and restarts there.
			m_partIndex++;
			m_letterIndex = 0;
		}
	}

	/// <summary>
	/// Swaps the text without restarting the typing; while typing, the label updates only once the
	/// current run ends.
	/// </summary>
	public void SwitchContent(string value)
	{
		string content = value != null && value.Length > 0 ? value : null;
		if (content == m_content)
		{
			//Not updating because the content hasn't changed.
			return;
		}

		m_content = content;
		_ParseForTags(m_content);

		if (IsTyping)
		{
			return;
		}

		m_label.text = m_content;
	}

	private void _Reset(bool shouldClearContent = true)
	{
		if (shouldClearContent)
		{
			m_content = null;
		}

		m_letterIndex = 0;
		m_partIndex = 0;
		m_remainingTypingTimeInSeconds = m_typingTimeInSeconds;
	}

	/// <summary>
	/// Splits content into alternating tag pairs and plain text: an opening tag starts a part, the
	/// next tag closes it, and text between parts becomes its own untagged part.
	/// </summary>
	private void _ParseForTags(string content)
	{
		m_parts.Clear();

		if (content == null)
		{
			return;
		}

		int i = 0;
		bool isOpeningTag = true;
		int length = content.Length;
		int level = 0;
		Part part = new Part();
		string text = string.Empty;

		//Parse the text to find rich text tags.
		while (i < length)
		{
			if (!content[i].Equals('<'))
			{
				//Append any non-tag characters
				text += new string(content[i], 1);
				i++;
				continue;
			}

			if (isOpeningTag)
			{
				//If we are parsing a new opening tag, there is possibly some
				// accumulated text in between
				// the previous tag. Add it to the list.
				part = new Part();
				part.TextMeshProUGUI = text;
				m_parts.Add(part);

				text = string.Empty;

				part = new Part();
			}

			int tagWidth = 0;
			// Only m_maxRichTextTagWidth characters past '<' are searched for '>', so longer tags
			// count as incomplete.
			int j = i + 1;
			bool found = false;
			while (j < length && tagWidth < m_maxRichTextTagWidth)
			{
				tagWidth++;
				if (content[j].Equals('>'))
				{
					j++;
					found = true;
					break;
				}
				j++;
			}

			if (found)
			{
				//Tag found, now check its content
				if (isOpeningTag)
				{
					// The tag length is tagWidth plus one for the '<'; e.g. "<b>" gives tagWidth 2
					// and a 3 character substring.
					part.TagOpen = content.Substring(i, tagWidth + 1);
				}
				else
				{
					part.TextMeshProUGUI = text;
					part.TagClose = content.Substring(i, tagWidth + 1);

					//Mark this part as completed, and add it to the list.
					m_parts.Add(part);
				}

				//Update the index to ignore the parsed tag
				i = j;
				level += tagWidth;
				text = string.Empty;
			}
			else
			{
				//If the tag is incomplete, ignore it and continue parsing
				i++;
			}

			//Update the tag state. It will be opening if we either find
			// a complete pair of opening and closing tags,
			// or if we find an incomplete tag.
			isOpeningTag = !isOpeningTag;
		}

		//Adds the trailing text (if it exists)
		if (text.Length > 0)
		{
			part = new Part();
			part.TextMeshProUGUI = text;
			m_parts.Add(part);
		}
	}
}
