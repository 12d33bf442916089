/*
 * Splits text line by line into lists of fields and passes each list to a callback, stopping as
 * soon as the callback returns false. The file, text and TextAsset entry points all end in
 * ReadStream. ParseLine ignores everything from the first lineComment marker onward, then cuts the
 * rest at each separator character. The same List instance is cleared and refilled for every line,
 * so a callback has to copy any fields it wants to keep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mighty.Tools.Utils
{
    public class CsvReader
    {
		/// <summary>
		/// LineParsed的委托，返回值说明了是否中断解析过程。
		/// </summary>
		public delegate bool LineParsed( List<string> line );

		// 文本默认使用UTF-8编码
		Encoding m_textEncoding = Encoding.UTF8;
		/// <summary>
		/// This is passed to the StreamReader as its buffer size in characters.
		/// </summary>
		int m_bufferSize = 256;
		List<string> m_lineBuffer;

		public CsvReader( char separator = ';', string lineComment = "--", int bufferSize = 256 ) : this( Encoding.UTF8, separator, lineComment, bufferSize ) { }
		
		public CsvReader( Encoding textEncoding, char separator = ';', string lineComment = "--", int bufferSize = 256 )
		{
			this.textEncoding = textEncoding;
			this.separator = separator;
			this.lineComment = lineComment;
			skipEmptyLine = true;
			m_bufferSize = bufferSize;

			m_lineBuffer = new List<string>();
		}

		#region 配置属性
		public Encoding textEncoding { get; set; }

		public char separator { get; set; }

		public bool skipEmptyLine { get; set; }

		public string lineComment { get; set; }
		#endregion

		#region 调用接口
		public void ReadFile( string filePath, LineParsed lineParsedCallback )
		{
			using( var fs = new FileStream( filePath, FileMode.Open, FileAccess.Read ) )
			{
				ReadStream( fs, lineParsedCallback );
			}
		}

		public void ReadText( string text, LineParsed lineParsedCallback )
		{
			// If textEncoding has been set to null, the UTF-8 field is used instead, both here and
			// in ReadStream.
			using( var ms = new MemoryStream( ( textEncoding ?? m_textEncoding ).GetBytes( text ) ) )
			{
				ReadStream( ms, lineParsedCallback );
			}
		}

		public void ReadTextAsset( UnityEngine.TextAsset asset, LineParsed lineParsedCallback )
		{
			ReadText( asset.text, lineParsedCallback );
		}

		public void ReadStream( Stream stream, LineParsed lineParsedCallback )
		{
			// Byte-order-mark detection is on, so a BOM at the start of the stream overrides the
			// configured encoding.
			using( var reader = new StreamReader( stream, textEncoding ?? m_textEncoding, true, m_bufferSize ) )
			{
				string line;
				bool continueOrAbort = true;

				while( continueOrAbort && ( line = reader.ReadLine() ) != null )
				{
					continueOrAbort = ParseLine( line, lineParsedCallback );
				}
			}
		}
		#endregion

		private bool ParseLine( string line, LineParsed lineParsedCallback )
		{
			int pos = 0, size = 0;
			int lineLength = FindLineLength( line );

			m_lineBuffer.Clear();

			// For example, "a;;b--x" with ';' is cut to "a;;b" and gives the fields "a", "" and
			// "b". A trailing separator, as in "a;", adds no empty field, because pos jumps past
			// the end.
			while( pos < lineLength )
			{
				int p = line.IndexOf( separator, pos, lineLength - pos );
				if( p == -1 )
				{
					size = lineLength - pos;
				}
				else
				{
					size = p - pos;
				}

				m_lineBuffer.Add( line.Substring( pos, size ) );

				pos = pos + size + 1;
			}

			// A blank or comment-only line produces no fields. With skipEmptyLine on, such a line
			// is skipped without calling the callback, and parsing carries on.
			if( !skipEmptyLine || m_lineBuffer.Count > 0 )
				return lineParsedCallback( m_lineBuffer );
			return true;
		}

		private int FindLineLength( string line )
		{
			int lcIndex = line.IndexOf( lineComment );
			return lcIndex < 0 ? line.Length : lcIndex;
		}
    }
}
