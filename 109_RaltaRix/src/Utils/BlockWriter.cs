/*
 * BlockWriter turns text containing control-character markers into indented output. Write scans
 * each character: block markers change the nesting depth and may force a line break, and ordinary
 * characters at the start of a line are preceded by one Tab per depth level. The processed text is
 * both returned and passed to the virtual WriteString, which subclasses redirect to the console, a
 * TextWriter or an in-memory StringWriter. Because atNewline and depth persist between calls,
 * indentation carries across successive Write calls.
 */
namespace RaltaRix.Utils
{
	using System;
	using System.IO;
	using System.Text;

	/// <summary>This module defines the types needed to write out program code.
	/// The code is written according to a specified indentation class and
	/// mechanism.</summary>
   public class BlockWriter
	{

		/// <summary>
		/// These control characters are consumed by Write and never reach the output; the newline
		/// marker is replaced by the Newline property.
		/// </summary>
		public const char BeginBlockMarker = '\a';
		public const char EndBlockMarker = '\b';
		public const char EndAllBlocksMarker = '\f';
		public const char NewlineMarker = '\n';

		/// <summary>
		/// When true, the next ordinary character is preceded by depth copies of Tab; it starts
		/// true so the very first line is indented too.
		/// </summary>
		private bool atNewline;
		private int depth;

		/// <summary>Creates a new block writer</summary>
		public BlockWriter()
		{
			this.atNewline = true;
			this.depth = 0;
		}

		/// <summary>The newline string</summary>
		public virtual string Newline
		{
			get
			{
				// Because the default equals NewlineMarker, WriteLine's Newline passes through
				// Write as the newline marker.
				return "\n";
			}
		}

		/// <summary>The tab string</summary>
		public virtual string Tab
		{
			get
			{
				return "    ";
			}
		}

		/// <summary>Returns true if the writer is at a new line</summary>
		public bool AtNewline
		{
			get
			{
				return this.atNewline;
			}
		}

		/// <summary>The depth of the block writer - used for writing the correct
		/// amount of indentation</summary>
		public int Depth
		{
			get
			{
				return this.depth;
			}
		}

		/// <summary>Writes the specified string</summary>
		/// <param name="s">A string to write to the writer</param>
		/// <returns>The string that is written to the writer</returns>
		public string Write(string s)
		{
			string returnValue = string.Empty;

			if (s != null && s.Length > 0)
			{
				StringWriter buf = new StringWriter();

				// One-based position of the current character, so index < s.Length is false only
				// for the last character.
				int index = 1;
				foreach (char c in s)
				{
					if (c == BeginBlockMarker)
					{
						// Start a new block
						if (!this.atNewline)
						{
							buf.Write(this.Newline);
							this.atNewline = true;
						}
						// Depth rises after any pending break, so the next line is one level
						// deeper: Write("if (x)\a") emits "if (x)\n", and a following Write("y;")
						// emits "    y;".
						this.depth++;
					}
					else if (c == EndBlockMarker)
					{
						// End a block
						if (!this.atNewline &&
							 index < s.Length)
						{
							buf.Write(this.Newline);
							this.atNewline = true;
						}
						// The break above is skipped when the end marker is the string's last
						// character, so Write("}\b") emits "}" and leaves the line open for the
						// next call.
						this.depth--;
						// Surplus end markers clamp depth at zero, so they never produce negative
						// indentation.
						if (this.depth < 0)
						{
							this.depth = 0;
						}
					}
					else if (c == EndAllBlocksMarker)
					{
						// End all blocks
						if (!this.atNewline)
						{
							buf.Write(this.Newline);
							this.atNewline = true;
						}
						this.depth = 0;
					}
					else if (c == NewlineMarker)
					{
						// A newline is written even when already at a line start, so blank lines
						// are possible; blank lines get no indentation because tabs are only added
						// before an ordinary character.
						this.atNewline = true;
						buf.Write(this.Newline);
					}
					else
					{
						if (this.atNewline)
						{
							// Write out a number of tabs equal to the depth
							// of the block we're in
							for (int j = 0; j < this.depth; j++)
							{
								buf.Write(this.Tab);
							}
							this.atNewline = false;
						}
						buf.Write(c);
					}
					++index;
				}

				// Return the string and also write it to the real writer
				returnValue = buf.ToString();
				// WriteString receives only processed text with markers already removed.
				this.WriteString(returnValue);
			}

			return returnValue;
		}

		/// <summary>Writes the specified formatted string</summary>
		/// <param name="fmt">The format specifier for the string</param>
		/// <param name="args">The arguments used to contstruct the final
		/// written string</param>
		/// <returns>The string that is written to the writer</returns>
		public string Write(string fmt, params object[] args)
		{
			// Formatting happens first, so markers inside the arguments are interpreted too.
			return this.Write(RaltaRix.Utils.StringAPI.Str(fmt, args));
		}

		/// <summary>Writes the current newline to the writer</summary>
		/// <returns>The string that is written to the writer</returns>
		public string WriteLine()
		{
			return this.Write(Newline);
		}

		/// <summary>Writes the specified string followed by a newline</summary>
		/// <param name="s">The string to write to the writer</param>
		/// <returns>The string that is written to the writer</returns>
		public string WriteLine(string s)
		{
			// The appended Newline goes through the same marker processing as the text.
			return this.Write(RaltaRix.Utils.StringAPI.Str("{0}{1}", s, this.Newline));
		}

		/// <summary>Writes the specified string followed by a newline</summary>
		/// <param name="fmt">The format to use for the resulting string</param>
		/// <param name="args">The arguments to use in the format statement
		/// </param>
		/// <returns>The string that is written to the writer</returns>
		public string WriteLine(string fmt, params object[] args)
		{
			return this.WriteLine(StringAPI.Str(fmt, args));
		}

		/// <summary>Callback delegate for writing list items</summary>
		public delegate bool ListItemWriter(BlockWriter w, object item);

		/// <summary>Writes an object enumeration using a specified itemWriter</summary>
		public string WriteList(string beg, string end, string sep, 
			                     ListItemWriter itemWriter, 
			                     System.Collections.IEnumerable items)
		{
			ErrorAPI.Require(itemWriter, "itemWriter");
			ErrorAPI.Require(items, "items");

			StringWriter buf = new StringWriter();

			if (beg != null && beg.Length > 0)
			{
				// Each piece goes through this.Write, so it reaches the output immediately; buf
				// only collects the processed pieces for the return value.
				buf.Write(this.Write(beg));
			}

			// A separator goes only between items whose callback returned true, so skipped items
			// add nothing, not even a separator.
			bool needSep = (sep != null && sep.Length > 0);
			bool firstWritten = true;


			foreach (object item in items)
			{
				// Each item is rendered into a fresh writer at depth zero. Its text is then re-fed
				// through this writer, which adds the current indentation at each line start:
				// inner "a\n\tb" at depth 1 becomes "    a\n    \tb".
				BlockStringWriter w = new BlockStringWriter();
				bool didWrite = itemWriter(w, item);
				if (didWrite)
				{
					if (needSep)
					{
						if (firstWritten)
						{
							firstWritten = false;
						}
						else
						{
							buf.Write(this.Write(sep));
						}
					}
					buf.Write(this.Write(w.ToString()));
				}
			}

			if (end != null && end.Length > 0)
			{
				buf.Write(this.Write(end));
			}

			return buf.ToString();
		}

		public string WriteList(string sep, 
			ListItemWriter itemWriter, 
			System.Collections.IEnumerable items)
		{
			return this.WriteList(null, null, sep, itemWriter, items);
		}

		public string WriteList(ListItemWriter itemWriter, 
			System.Collections.IEnumerable items)
		{
			return this.WriteList(null, null, null, itemWriter, items);
		}

		/// <summary>
		/// The cast makes the call bind to the IEnumerable overload; otherwise the object[]
		/// argument would select this params overload again.
		/// </summary>
		public string WriteList(string beg, string end, string sep,
			ListItemWriter itemWriter, params object[] items)
		{
			return this.WriteList(beg, end, sep, itemWriter, (System.Collections.IEnumerable)items);
		}

		public string WriteList(string sep,
			ListItemWriter itemWriter, params object[] items)
		{
			return this.WriteList(null, null, sep, itemWriter, (System.Collections.IEnumerable)items);
		}

		public string WriteList(ListItemWriter itemWriter, params object[] items)
		{
			return this.WriteList(null, null, null, itemWriter, (System.Collections.IEnumerable)items);
		}


		/// <summary>A simple function that just writes the passed-in string
		/// to the console</summary>
		/// <param name="s">The string to write</param>
		protected virtual void WriteString(string s)
		{
			// Default destination; BlockConsoleWriter relies on this without overriding it.
			Console.Write(s);
		}
	}


	/// <summary>A block writer that ouptut to the console</summary>
	public class BlockConsoleWriter : BlockWriter
	{
		/// <summary>Constructs a new BlockConsoleWriter object</summary>
		public BlockConsoleWriter() : base()
		{
		}
	}


	/// <summary>A block writer that outputs to a specified text writer</summary>
	public class BlockTextWriter : BlockWriter
	{
		/// <summary>
		/// Destination for all processed output, set by the constructor or the Writer setter.
		/// </summary>
		TextWriter w = null;


		/// <summary>Constructs a new BlockTextWriter object</summary>
		/// <param name="trg">A TextWriter object used for writing block-format
		/// strings</param>
		public BlockTextWriter(TextWriter trg) : base()
		{
			ErrorAPI.Require(trg, "trg");

			this.w = trg;
		}


		/// <summary>Gets or sets the internal output TextWriter to which all output
		/// will be directed</summary>
		protected TextWriter Writer
		{
			get
			{
				return this.w;
			}
			set
			{
				ErrorAPI.Require(value, "Writer.value");
				w = value;
			}
		}


		/// <summary>Write the specified string to the internal output TextWriter.
		/// The calling method usually has already performed block processing necessary on the string before calling WriteString.</summary>
		/// <param name="s">The string to write to the internal output TextWriter</param>
		protected override void WriteString(string s)
		{
			// Output goes to the wrapped writer instead of the console.
			w.Write(s);
		}
		
	}

	/// <summary>A block writer that outputs to a StringBuilder</summary>
	public class BlockStringWriter : BlockTextWriter
	{
		/// <summary>Constructs a new BlockStringWriter object</summary>
		public BlockStringWriter() 
			: base(new StringWriter())
		{
		}


		/// <summary>Gets the length of the text written by this object</summary>
		public int Length
		{
			get
			{
				StringWriter sw = (this.Writer as StringWriter);
				// Counts the processed characters accumulated so far, markers excluded.
				StringBuilder sb = sw.GetStringBuilder();
				return sb.Length;
			}
		}

      public override string Tab
      {
         get
         {
            // Indents with a tab character, which WriteList's per-item writers also use.
            return "\t";
         }
      }

		/// <summary>Gets the string written to the writer</summary>
		/// <returns>The string written to the writer</returns>
		public override string ToString()
		{
			StringWriter sw = (this.Writer as StringWriter);
			// Returns everything written since construction.
			return sw.ToString();
		}
	}


   /// <summary>Formatter for generating command strings</summary>
   public class CommandWriter : BlockStringWriter
   {
      public override string Tab
      {
         get
         {
            // Restores four-space indentation while keeping in-memory accumulation.
            return "    ";
         }
      }

      /// <summary>Constructor for CommandWriter</summary>
      public CommandWriter()
         : base()
      {
      }
   }
}
