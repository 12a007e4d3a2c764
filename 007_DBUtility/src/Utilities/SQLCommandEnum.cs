/*
 * Splits SQL script text from a reader into commands, one per MoveNext, each made of the non-blank
 * lines before a line holding only "/" or "GO".
 */
using System;
using System.Collections;
using System.IO;

namespace DBUtility.Utilities
{
  /// <summary>
  /// Returns each command in a file
  /// </summary>
  internal class SQLCommandEnum : IEnumerator
  {
    private StreamReader sqlFile;
    private string command;
    private bool stripComments;

    public SQLCommandEnum(StreamReader pSqlFile, bool pStripComments)
    {
      stripComments = pStripComments;
      sqlFile = pSqlFile;
    }

    object IEnumerator.Current
    {
      get{ return command; }
    }

    public string Current
    {
      get{ return command; }
    }

    public bool MoveNext()
    {
      command = string.Empty;
      string line =string.Empty;
      while((line = sqlFile.ReadLine()) != null)
      {
        if(stripComments)
          line = RemoveComment(line);
        string trimmedLine = line.Trim();
        if(!string.IsNullOrEmpty(trimmedLine))
        {
          // A separator ends the command and is dropped; if nothing was gathered yet, MoveNext
          // returns false.
          if(trimmedLine == "/" || trimmedLine == "GO")
          {
            break;
          }
          else
          {
            if(!string.IsNullOrEmpty(command))
            {
              // Lines join with newlines, keeping their leading indentation.
              command += Environment.NewLine;
            }
            command += line.TrimEnd();
          }
        }
        else
        {
          continue;
        }
      }

      // At end of file, gathered text with no trailing separator is still returned as a command.
      if(!string.IsNullOrEmpty(command))
        return true;
      else
        return false;
    }

    public void Reset()
    {
      command = null;
      // Discarding buffered data after rewinding stops the reader returning text read before the
      // rewind.
      sqlFile.BaseStream.Position = 0;
      sqlFile.DiscardBufferedData();
    }

    private static string RemoveComment(string line)
    {
      // Cuts at the first "--" in the line, so "SELECT 1 -- x" becomes "SELECT 1 ".
      int index = line.IndexOf("--", StringComparison.OrdinalIgnoreCase);
      if(index == 0)
      {
        return "";
      }
      else
      {
        if(index != -1)
        {
          line = line.Substring(0, index);
        }
      }
      return line;
    }
  }
}
