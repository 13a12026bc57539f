/*
 * Reads a clip's timed subtitle file into SubtitleBlock entries, each with start and end seconds,
 * an optional speaker and a flag for the line players dub over. Two lists are kept. The full copy
 * is what the script builders read. The working list is consumed from the front as playback time
 * moves forward. GetForTime and the other playback calls only look at the head of the working
 * list, so time must only move forward; ResetToOriginal restores every block for a replay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

public class SRTParser
{
	private List<SubtitleBlock> _originalSubtitles;
	private List<SubtitleBlock> _subtitles;

	private string _filename;

	private int _currentIndex;

	private float _lastSubtitleTime;

	public SRTParser(string movieFilename)
	{
		// The subtitle file has the clip's name with the extension swapped, e.g. "intro.mp4"
		// becomes "intro.srt"; a name without ".mp4" is used unchanged.
		_filename = movieFilename.Replace(".mp4", ".srt");
		LoadFile();
	}

	public void LanguageChanged()
	{
		// Keeps the reloaded list at the same playback position by trimming it from the front to
		// the pending count. Example: the file has 12 blocks and 4 were still pending, so the
		// first 8 of the reload are removed.
		int numPastSubtitles = _subtitles.Count;
		LoadFile();

		while (_subtitles.Count > numPastSubtitles)
		{
			_subtitles.RemoveAt(0);
		}
	}

	private void LoadFile()
	{
		string fileToOpen = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "Subtitles" + Path.DirectorySeparatorChar + _filename;

		try
		{
			string contents = File.ReadAllText(fileToOpen);

			Load(contents);
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}

		// Copying the list means removals from the working list never shrink the full copy, though
		// both lists share the same block objects.
		if (_subtitles == null)
		{
			_originalSubtitles = null;
			return;
		}

		_originalSubtitles = new List<SubtitleBlock>(_subtitles);
	}

	public void ResetToOriginal()
	{
		if (_originalSubtitles == null)
		{
			_subtitles = null;
			return;
		}

		_subtitles = new List<SubtitleBlock>(_originalSubtitles);
	}

	public SubtitleBlock GetDubBlock()
	{
		if (_subtitles == null)
		{
			return null;
		}

		for (int subtitlesIndex = 0; subtitlesIndex < _subtitles.Count; subtitlesIndex++)
		{
			if (_subtitles[subtitlesIndex].IsForDub)
			{
				return _subtitles[subtitlesIndex];
			}
		}

		return null;
	}

	public bool HasSubtitles()
	{
		return _subtitles != null && _subtitles.Count > 0;
	}

	private void Load(string text)
	{
		// Falls back to "\r" and then the platform newline only when "\n" yields a single piece;
		// stray "\r" left by "\r\n" endings is stripped from each line below.
		string[] allLines = text.Split(new[] { "\n" }, StringSplitOptions.None);

		if( allLines.Length <= 1 )
			allLines = text.Split(new[] { "\r" }, StringSplitOptions.None);

		if( allLines.Length <= 1 )
			allLines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

		// Each block is read in three states: an index line, a "from --> to" timing line, then
		// text until a blank line. A line that doesn't fit the current state is skipped without
		// leaving that state.
		eReadState readState = eReadState.Index;

		_subtitles = new List<SubtitleBlock>();

		int tmpIndex = 0;
		double tmpFrom = 0;
		double tmpTo = 0;
		string tmpText = "";

		for (int i = 0; i < allLines.Length; i++)
		{
			string line = allLines[i].Replace("\r", string.Empty).Replace("\n", string.Empty);

			switch (readState)
			{
				case eReadState.Index:
					float parsedIndex;
					if( float.TryParse(line, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedIndex) )
					{
						tmpIndex = Mathf.FloorToInt(parsedIndex);

						readState = eReadState.Time;
					}
					break;
				case eReadState.Time:
					// Swapping the comma for a dot lets TimeSpan parse the milliseconds. Example:
					// "00:00:01,500 --> 00:00:03,000" gives From 1.5 and To 3.0.
					line = line.Replace(',', '.');
					string[] split = line.Split(new[] { "-->" }, StringSplitOptions.RemoveEmptyEntries);

					TimeSpan ts0;
					TimeSpan ts1;

					if ( split.Length == 2 && TimeSpan.TryParse(split[0].Trim(), out ts0) && TimeSpan.TryParse(split[1].Trim(), out ts1) )
					{
						tmpFrom = ts0.TotalSeconds;
						tmpTo = ts1.TotalSeconds;

						readState = eReadState.Text;
					}

					break;
				case eReadState.Text:
					if (!string.IsNullOrEmpty(tmpText))
					{
						tmpText += "\n";
					}

					tmpText += line;

					// The last line of the file also closes a block, so a file without a trailing
					// blank line keeps its final block; text that trims to nothing adds no block.
					if (string.IsNullOrEmpty(line) || i == allLines.Length - 1)
					{
						tmpText = tmpText.Trim();

						if (tmpText.Length > 0)
						{
							_subtitles.Add(new SubtitleBlock(tmpIndex, tmpFrom, tmpTo, tmpText.Trim()));
						}

						tmpText = string.Empty;
						readState = eReadState.Index;
					}
					break;
			}
		}
	}

	/// <summary>
	/// At most one block is removed per call: if time has passed the head block's end, that block
	/// is dropped and the next one checked. Example with blocks 1.0–2.5 and 3.0–4.0: time 2.7 drops
	/// the first and returns Blank, since the second hasn't started; time 3.2 then returns the
	/// second.
	/// </summary>
	public SubtitleBlock GetForTime(float time)
	{
		_lastSubtitleTime = time;

		if( _subtitles.Count > 0 )
		{
			SubtitleBlock firstSubtitle = _subtitles[0];

			if( time >= firstSubtitle.To )
			{
				_subtitles.RemoveAt(0);

				if( _subtitles.Count == 0 )
				{
					return null;
				}

				firstSubtitle = _subtitles[0];
			}

			if( firstSubtitle.From > time )
			{
				return SubtitleBlock.Blank;
			}

			return firstSubtitle;
		}

		return null;
	}

	public bool NoMoreSubtitles()
	{
		return _subtitles.Count == 0;
	}

	public SubtitleBlock GetNextAfterTime(float time)
	{
		// Because GetForTime runs first, a finished head block is removed here too. In a gap the
		// head is the upcoming block; otherwise the head is current and the next is at index 1.
		// Returns null when fewer than two blocks remain.
		SubtitleBlock currentBlock = GetForTime(time);

		if( currentBlock == null || _subtitles.Count <= 1 )
		{
			return null;
		}

		if( currentBlock == SubtitleBlock.Blank )
		{
			return _subtitles[0];
		}

		return _subtitles[1];
	}

	public void RemoveCurrentSubtitle()
	{
		if( _subtitles.Count == 0 )
		{
			return;
		}

		_subtitles.RemoveAt(0);
	}

	public SubtitleBlock GetNextSubtitle()
	{
		if( _subtitles.Count == 0 )
		{
			return null;
		}

		SubtitleBlock subtitle = _subtitles[0];

		_subtitles.RemoveAt(0);

		return subtitle;
	}

	public SubtitleBlock GetFirstSubtitle()
	{
		if (_subtitles.Count == 0)
		{
			return null;
		}

		return _subtitles[0];
	}

	/// <summary>
	/// Builds TextMesh Pro rich text from the full copy. A speaker change opens a paragraph with
	/// the name centered in upper case, and that speaker's following lines are joined with spaces.
	/// A line wrapped in parentheses becomes a centered direction, and the remembered speaker is
	/// cleared so the next spoken line repeats the name. Lines with no speaker join the open
	/// paragraph.
	/// </summary>
	public string GetScript()
	{
		if( _originalSubtitles == null || _originalSubtitles.Count == 0 )
		{
			return "";
		}

		string output = "";
		string lastSpeaker = null;
		string line = "";

		for( int index = 0; index < _originalSubtitles.Count; index++ )
		{
			line = line.Trim();

			SubtitleBlock subtitle = _originalSubtitles[index];
			string text = subtitle.IsForDub ? "[Inserta Riff aqui]" : subtitle.Text;

			if( subtitle.Speaker != null )
			{
				if( subtitle.Speaker != lastSpeaker )
				{
					if( !string.IsNullOrWhiteSpace(line) )
					{
						output += line + "\n\n";
					}

					line = "<align=\"center\">" + subtitle.Speaker.ToUpper() + "</align>\n";
					line += "<align=\"left\">" + text;

					lastSpeaker = subtitle.Speaker;
				}
				else
				{
					if( !string.IsNullOrWhiteSpace(line) )
					{
						line += " ";
					}

					line += text;
				}
			}
			else if( subtitle.Text.StartsWith("(") )
			{
				if( !string.IsNullOrEmpty(line) )
				{
					output += line + "\n\n";
				}

				bool endsWithClosingParen = subtitle.Text.EndsWith(")");

				line = "";

				if( endsWithClosingParen )
				{
					line += "<align=\"center\">";
				}

				line += text;

				if( endsWithClosingParen )
				{
					output += line + "\n\n";

					line = "";
					lastSpeaker = null;
				}
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(line))
				{
					line += " ";
				}
				else
				{
					line = "<align=left>";
				}

				line += text;
			}
		}

		if( !string.IsNullOrEmpty(line) )
		{
			output += line + "\n";
		}

		return output;
	}

	public string GetScriptHtml()
	{
		try
		{
			return GenerateScriptHtml();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		return "";
	}

	/// <summary>
	/// Follows the same grouping rules as GetScript but emits HTML paragraphs with classes. A dub
	/// block closes the open paragraph, prints the speaker name only if it changed, then adds a
	/// placeholder paragraph and skips its own text.
	/// </summary>
	private string GenerateScriptHtml()
	{
		if (_originalSubtitles == null || _originalSubtitles.Count == 0)
		{
			return "";
		}

		string output = "";
		string lastSpeaker = null;
		string line = "";

		for (int index = 0; index < _originalSubtitles.Count; index++)
		{
			line = line.Trim();

			SubtitleBlock subtitle = _originalSubtitles[index];

			if (subtitle.IsForDub)
			{
				if (!string.IsNullOrWhiteSpace(line))
				{
					output += line + "</p>";
				}

				line = "";

				if (subtitle.Speaker != null && subtitle.Speaker != lastSpeaker)
				{
					output += @"<p class=""character-name"">" + subtitle.Speaker.ToUpper() + "</p>";
					lastSpeaker = subtitle.Speaker;
				}

				output += @"<p class=""character-name"">[Inserta Riff aqui]</p>";

				continue;
			}

			string text = subtitle.Text;

			if (subtitle.Speaker != null)
			{
				if (subtitle.Speaker != lastSpeaker)
				{
					if (!string.IsNullOrWhiteSpace(line))
					{
						output += line + "</p>";
					}

					line = @"<p class=""character-name"">" + subtitle.Speaker.ToUpper() + "</p>";
					line += @"<p class=""dialog"">" + text;

					lastSpeaker = subtitle.Speaker;
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(line))
					{
						line += " ";
					}

					line += text;
				}
			}
			else if (subtitle.Text.StartsWith("("))
			{
				if (!string.IsNullOrEmpty(line))
				{
					output += line + "</p>";
				}

				bool endsWithClosingParen = subtitle.Text.EndsWith(")");

				line = "";

				if (endsWithClosingParen)
				{
					line += @"<p class=""scene-description"">";
				}

				line += text;

				if (endsWithClosingParen)
				{
					output += line + "</p>";

					line = "";
					lastSpeaker = null;
				}
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(line))
				{
					line += " ";
				}
				else
				{
					line = @"<p class=""dialog"">";
				}

				line += text;
			}
		}

		if (!string.IsNullOrEmpty(line))
		{
			output += line + "</p>";
		}

		return output;
	}

	private enum eReadState
	{
		Index	= 0,
		Time	= 1,
		Text	= 2,
	}
}

public class SubtitleBlock
{
	public int Index				{ get; private set; }
	public double Length			{ get; private set; }
	public double From				{ get; private set; }
	public double To				{ get; private set; }
	public string Text				{ get; private set; }
	public string Speaker			{ get; private set; }

	public bool IsForDub			{ get; private set; }
	public Gender Gender			{ get; private set; }

	private const string regexPattern = @"\[(.*?)\]";

	private static SubtitleBlock _blank;
	public static SubtitleBlock Blank
	{
		get
		{
			return _blank ?? (_blank = new SubtitleBlock(0, 0, 0, string.Empty));
		}
	}

	public SubtitleBlock(int index, double from, double to, string text)
	{
		Index = index;

		From = from;
		To = to;

		Length = to - from;

		// The speaker is everything before the first colon. Example: "ANNA: Run! [dub_female]"
		// gives Speaker "ANNA", Text "Run!", IsForDub true and Gender FEMALE.
		if( text.Contains(":") )
		{
			string[] split = text.Split(':');

			Speaker = split[0].Trim();
			Text = text.Substring(Speaker.Length + 1).Trim();
		}
		else
		{
			Text = text.Trim();
		}

		Gender = Gender.MALE;

		// Any bracketed tag marks the block for dubbing, even an unrecognised one. Every tag is
		// removed from Text; if several gender tags appear, the last one wins.
		foreach( Match match in Regex.Matches(Text, regexPattern) )
		{
			IsForDub = true;
			Text = Text.Replace(match.Value, "").Trim();

			switch( match.Value.Replace("[", "").Replace("]", "").ToLower() )
			{
				case "dub_female":
				case "female_dub":
					Gender = Gender.FEMALE;
					break;
				case "dub_male":
				case "male_dub":
					Gender = Gender.MALE;
					break;
			}
		}
	}
}
