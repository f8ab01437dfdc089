/*
 * Splits semicolon-separated text into rows of fields; double-quoted fields may contain
 * semicolons, line breaks and doubled quotes. Load reads a file with the given encoding and passes
 * its text to Parse. Parse scans one character at a time and appends each finished row to Lines,
 * so repeated calls keep adding to the same list.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Load a file with semicolons and double quotes ... double quotes in the form ex:
/// 1;123.123;"isn't here";aaa;"Another be ""tested""";132;"OK"
/// returns :  
/// 1
/// 123.123
/// isn't here
/// aaa
/// Another be "tested"
/// 132
/// OK
/// </summary>
public class fgCSVReader
{

    /// <summary>
    /// Rows in input order; each row is its own list, copied from the working buffer when stored.
    /// </summary>
    public List<List<string>> Lines
    {
        get;
        private set;
    }

    public fgCSVReader()
    {
        Lines = new List<List<string>>();
    }

    /// <summary>
    /// Loads a CSV file
    /// </summary>
    /// <param name="path">Path.</param>
    /// <param name="encoding">Encoding.</param>
    public void Load(string path, Encoding encoding)
    {
        string contents = System.IO.File.ReadAllText(path, encoding);
        Parse(contents);
    }

    /// <summary>
    /// Parse the specified string as a CSV
    /// </summary>
    /// <param name="content">Content.</param>
    public void Parse(string content)
    {
        int ContentLength = content.Length;

        int index = 0;
        List<string> Line = new List<string>();

        StringBuilder sbWord = new StringBuilder(string.Empty);

        // True while inside a quoted field, where ; and line breaks are kept as text.
        bool bEscaping = false;

        while (index < ContentLength)
        {
            char c = content[index++];

            switch (c)
            {
                case '"':
                    {
                        // A quote opens quoting wherever it appears, even mid-field, and the quote
                        // character itself is never stored.
                        if (!bEscaping)
                            bEscaping = true;
                        else
                        {
                            // A closing quote as the very last character ends the field and the
                            // row through the newline case.
                            if (index == ContentLength)
                            {
                                bEscaping = false;
                                goto case '\n';
                            }
                            // si suit x
                            if (content[index] == '"')
                            {
                                // Two quotes inside a quoted field become one literal quote, and
                                // index skips past the second quote.
                                sbWord.Append("\"");
                                index++;
                            }
                            else
                                bEscaping = false;
                        }
                    }
                    break;
                // Carriage returns are dropped everywhere, even inside quotes, so \r\n line ends
                // behave like \n.
                case '\r':
                    // Ignore
                    break;
                // A semicolon ends the field like a newline does, but the check below ends the row
                // only when the semicolon is the last character.
                case ';':
                    goto case '\n';
                case '\n':
                    {
                        if (bEscaping)
                        {
                            sbWord.Append(c);
                        }
                        else
                        {
                            // An empty line adds an empty field, so it becomes a row holding one
                            // empty string.
                            Line.Add(sbWord.ToString());
                            sbWord.Length = 0;

                            // For a;b\n, a is added at the ; and b at the \n, and the row [a, b]
                            // is stored. A trailing ; closes the row without an extra empty field,
                            // so a; gives [a].
                            if (c == '\n' || index == ContentLength)
                            {
                                // A copy is stored because Line is cleared and reused for the next
                                // row.
                                Lines.Add(new List<string>(Line));
                                Line.Clear();
                            }
                        }
                    }
                    break;
                default:
                    sbWord.Append(c);
                    break;
            }
        }

        // Flushes a last row that did not end with a newline, so a;b gives [a, b]. Text ending in
        // \n leaves both buffers empty, so no blank row is added; an unclosed quote keeps its text
        // here.
        if (sbWord.Length > 0 || Line.Count > 0)
        {
            Line.Add(sbWord.ToString());
            Lines.Add(new List<string>(Line));
        }
    }
}
