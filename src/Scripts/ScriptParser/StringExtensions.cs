/*
 * String helpers for a line-based script parser. They split text into lines, and into words with
 * double-quoted phrases kept whole. They also escape line breaks and cut off // comments.
 * SplitToWords reuses one static StringBuilder and list, clearing both at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public static class StringExtensions
{
    /// <summary>
    /// "\r\n" comes first so Windows line endings split cleanly without leaving a stray \r. A lone
    /// \r is not a separator.
    /// </summary>
    static readonly string[] newLineSeparator = new string[] { "\r\n", "\n" };

    public static string[] SplitToLines(this string text, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
    {
        return text.Split(newLineSeparator, options);
    }

    public static string EscapeLineBreaks(this string text)
    {
        // Turns real newline characters into the visible two-character sequences, so multi-line
        // text prints on one line.
        text = text.Replace("\n", @"\n");
        text = text.Replace("\r", @"\r");
        return text;
    }

    private enum TextState
    {
        Space,
        Word,
        Qoute,
    }

    static StringBuilder wordBuilder = new StringBuilder();
    static List<string> wordList = new List<string>();
    /// <summary>
    /// A three-state scan. For example, say "hello world" now yields say, hello world and now. An
    /// empty pair of quotes yields an empty-string entry.
    /// </summary>
    public static string[] SplitToWords(this string text, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
    {
        wordBuilder.Length = 0;
        wordList.Clear();
        TextState textState = TextState.Space;

        for (int i = 0; i < text.Length; i++)
        {
            switch (textState)
            {
                case TextState.Space:
                    // A quote opens a phrase only after whitespace or at the start of the text.
                    // Inside a word it is kept as an ordinary character, so a"b stays one word.
                    if (text[i] == '"')
                        textState = TextState.Qoute;
                    else if (text[i] == ' ' || text[i] == '\t')
                        textState = TextState.Space;
                    else
                    {
                        textState = TextState.Word;
                        wordBuilder.Append(text[i]);
                    }
                    break;
                case TextState.Word:
                    if (text[i] == ' ' || text[i] == '\t')
                    {
                        textState = TextState.Space;
                        wordList.Add(wordBuilder.ToString());
                        wordBuilder.Length = 0;
                    }
                    else
                    {
                        textState = TextState.Word;
                        wordBuilder.Append(text[i]);
                    }
                    break;
                case TextState.Qoute:
                    if (text[i] == '"')
                    {
                        textState = TextState.Space;
                        wordList.Add(wordBuilder.ToString());
                        wordBuilder.Length = 0;
                    }
                    else
                    {
                        textState = TextState.Qoute;
                        wordBuilder.Append(text[i]);
                    }
                    break;
                default:
                    break;
            }
        }

        // Flushes the last word, or an unclosed quoted phrase, left when the text ends. A closing
        // quote has already flushed its phrase.
        if (wordBuilder.Length > 0)
            wordList.Add(wordBuilder.ToString());

        return wordList.ToArray();
    }


    public static string StripDoubleSlashComment(this string line)
    {
        // Cuts at the first // anywhere in the line, including inside quoted text, and keeps any
        // spaces before it.
        var i = line.IndexOf("//");
        if (i != -1)
            return line.Substring(0, i);
        return line;
    }

}
