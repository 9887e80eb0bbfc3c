/*
 * Carries processing options and progress state for the XML transform pipeline, and answers named
 * settings through ResolveSetting. Reset restores the defaults and registers the instance as its
 * own cursor, which other classes fetch through GetCursor to read options such as IgnoreErrors.
 * Message and progress reporting go through WriteMessage and ReportProgress. These have empty
 * bodies here, so nothing is reported unless a subclass overrides them. A Transform assignment
 * takes its type and options from the TransformOptions value stored earlier, so TransformOptions
 * must be set first.
 */
using System;

namespace App.Crypto
{
	internal class ProcessorSettings : FilteredXmlTransform, IProcessor
	{
		protected internal bool PreserveWhitespace;
		protected internal bool NormalizeLineEndings;
		protected internal bool ReadFromProgressEvent;
		protected internal bool StrictMode;
		protected internal bool WriteToProgressEvent;
		protected internal bool IgnoreErrors;
		protected internal int LogLevel;
		protected internal long BytesRead;
		protected internal int Progress;
		protected internal int RangeStart;
		protected internal int RangeEnd;

		/**
		 * Creates a new instance of ProcessorSettings.
		 */
		public ProcessorSettings(object owner, object context) : base(owner, context)
		{
			// An EngineException from Reset is swallowed, so construction still succeeds.
			try
			{
				Reset();
			}
			catch (EngineException)
			{
			}

		}

		public virtual void WriteMessage(string message)
		{
		}

		public virtual void ReportProgress(long bytes, int progress, int mode, bool[] cancel)
		{
		}

		public bool GetPreserveWhitespace()
		{
			return PreserveWhitespace;
		}

		public void SetPreserveWhitespace(bool value)
		{
			PreserveWhitespace = value;
		}

		public bool GetNormalizeLineEndings()
		{
			return NormalizeLineEndings;
		}

		public void SetNormalizeLineEndings(bool value)
		{
			NormalizeLineEndings = value;
		}

		public bool GetReadFromProgressEvent()
		{
			return ReadFromProgressEvent;
		}

		public void SetReadFromProgressEvent(bool value)
		{
			ReadFromProgressEvent = value;
		}

		public bool GetWriteToProgressEvent()
		{
			return WriteToProgressEvent;
		}

		public void SetWriteToProgressEvent(bool value)
		{
			WriteToProgressEvent = value;
		}

		public bool GetStrictMode()
		{
			return StrictMode;
		}

		public void SetStrictMode(bool value)
		{
			StrictMode = value;
		}

		public bool GetIgnoreErrors()
		{
			return IgnoreErrors;
		}

		public void SetIgnoreErrors(bool value)
		{
			IgnoreErrors = value;
		}

		public int GetLogLevel()
		{
			return LogLevel;
		}

		public void SetLogLevel(int value)
		{
			LogLevel = value;
		}

		public long GetBytesRead()
		{
			return BytesRead;
		}

		public void SetBytesRead(long value)
		{
			BytesRead = value;
		}

		public int GetProgress()
		{
			return Progress;
		}

		public void SetProgress(int value)
		{
			Progress = value;
		}

		public int GetRangeStart()
		{
			return RangeStart;
		}

		public void SetRangeStart(int value)
		{
			RangeStart = value;
		}

		public int GetRangeEnd()
		{
			return RangeEnd;
		}

		public void SetRangeEnd(int value)
		{
			RangeEnd = value;
		}

		public void WriteMessageIfEnabled(string message, int level)
		{
			// Lower levels pass more readily: with the default LogLevel of 1, messages at levels 0
			// and 1 are written and level 2 is dropped.
			if (level <= LogLevel)
			{
				WriteMessage(message);
			}
		}

		public void UpdateProgressRange(long bytes, int start, int end, int percent, int mode, bool[] cancel)
		{
			BytesRead = bytes;
			RangeStart = start;
			RangeEnd = end;
			// Maps a percentage into the current range with integer math; e.g. start 20, end 60
			// and percent 50 give 20 + 40 * 50 / 100 = 40.
			Progress = RangeStart + (RangeEnd - RangeStart) * percent / 100;
			ReportProgress(BytesRead, Progress, mode, cancel);
		}

		public void ReportProgressAt(int progress, int mode, bool[] cancel)
		{
			Progress = progress;
			ReportProgress(BytesRead, Progress, mode, cancel);
		}

		public void ReportBytes(long bytes, int mode, bool[] cancel)
		{
			// Reports a byte count without storing it in BytesRead, keeping the current Progress.
			ReportProgress(bytes, Progress, mode, cancel);
		}

		public void WriteTextLine(string text)
		{
			SetOutputText(text);
		}

		public string GetInputXml()
		{
			// Returns the same text that LogInputSource prints as the input XML.
			return OutputText();
		}

		public void SetInputXml(string xml)
		{
			SetResultText(xml);
		}

		protected internal void LogInputSource()
		{
			try
			{
				// Sources are checked in the order stream, file, text, and only the first one
				// present is logged. An exception while probing the stream falls through to the
				// file check.
				if (InputSource != null && InputSource.AvailableBytes() > 0)
				{
					NotifyWarning("Input source is a stream. There are " + InputSource.AvailableBytes() + " available bytes.");
					return;
				}
			}
			catch (Exception)
			{
			}
			if (TextLength(InputFile()) > 0)
			{
				NotifyWarning(AppendText("Input file is: ", InputFile()));
				return;
			}
			if (TextLength(OutputText()) > 0)
			{
				NotifyWarning("Input XML is:");
				NotifyWarning(OutputText());
				NotifyWarning("End of Input XML.");
			}
		}


		/**
		 * Applies the transform to the input.
		 */
		private void ApplyTransform(string input, string transformType, string transformOption, string transformExtra, TextBuffer result)
		{
			ExecuteTransform(input, transformType, transformOption, transformExtra, result);
		}

		public void ExecuteTransform(string input, string transformType, string transformOption, string transformExtra, TextBuffer result)
		{
			// Input shorter than 256 characters with no '<' goes to RunWithInput, and anything
			// else goes to ProcessInputData; e.g. "data.xml" takes the first path and "<a/>" the
			// second.
			bool isDocument = ((TextLength(input) < 256) && FindIndex(input, "<", 0) < 0);

			TransformPipe sb = new TransformPipe();
			sb.AddCanonicalizerDefault(transformType, transformOption, PreserveWhitespace, NormalizeLineEndings, transformExtra);

			if (isDocument)
				sb.RunWithInput(input);
			else
				sb.ProcessInputData(input, true);

			result.Set((sb.GetOutput()));
		}

		/**
		 * Clears all properties to their default values.
		 */
		public override void Reset()
		{
			base.Reset();
			PreserveWhitespace = false;
			// Line-ending normalization is the only flag that Reset turns on.
			NormalizeLineEndings = true;
			ReadFromProgressEvent = false;
			WriteToProgressEvent = false;
			IgnoreErrors = false;
			StrictMode = false;
			LogLevel = 1;
			BytesRead = 0;
			Progress = 0;
			RangeStart = 0;
			RangeEnd = 0;
			// Registers this instance as the cursor, so code holding the cursor can read these
			// options through IProcessor.
			SetCursor(this);
		}

		public virtual void OnInitialize()
		{
		}

		/**
		 * Parses the transform names.
		 */
		private void ParseTransformOptions(TextBuffer transformType, TextBuffer transformOption, TextBuffer transformExtra)
		{
			StringList options = new StringList();
			transformType.Clear();
			transformOption.Clear();

			// PendingBuffer holds the TransformOptions value as "type,option,extra"; e.g. "a,b"
			// sets type a and option b and leaves transformExtra as it was.
			SplitTokens(PendingBuffer.GetText(), ",", options);
			if (options.Count() == 0)
			{
				throw new EngineException(ReservedCode602, "Transform type must not be empty");
			}

			transformType.Set((options.Get(0)));
			if (options.Count() > 1)
				transformOption.Set((options.Get(1)));
			if (options.Count() > 2)
				transformExtra.Set((options.Get(2)));
		}

		protected internal override string ResolveSetting(ArgumentReader setting)
		{
			// A Transform assignment runs the stored transform on the assigned value and returns
			// the result from OutputBuffer. A Transform query falls through to the base class.
			if (setting.IsName("Transform") && !setting.IsQuery())
			{
				TextBuffer transformType = new TextBuffer();
				TextBuffer transformOption = new TextBuffer();
				TextBuffer transformExtra = new TextBuffer();
				ParseTransformOptions(transformType, transformOption, transformExtra);
				if (transformType.Length() == 0)
				{
					throw new EngineException(ReservedCode602, "Transform type must not be empty");
				}
				// The type goes through MapTransformUriToName before use, with the result written
				// back into the same buffer.
				MapTransformUriToName(transformType.GetText(), transformType);
				ApplyTransform(setting.GetValue(), transformType.GetText(), transformOption.GetText(), transformExtra.GetText(), OutputBuffer);
				return OutputBuffer.GetText();
			}
			if (setting.IsName("TransformOptions"))
			{
				// A query returns the stored text; an assignment only stores it, for a later
				// Transform assignment to use.
				if (setting.IsQuery())
				{
					return PendingBuffer.GetText();
				}
				PendingBuffer.Set(setting.GetValue());
				return "";
			}
			if (setting.IsName("LogLevel"))
			{
				if (setting.IsQuery())
				{
					return GetLogLevel().ToString();
				}
				SetLogLevel(setting.GetInt());
			}
			else if (setting.IsName("PreserveWhitespace"))
			{
				if (setting.IsQuery())
				{
					// Booleans come back through bool.ToString, that is "True" or "False".
					return GetPreserveWhitespace().ToString();
				}
				SetPreserveWhitespace(setting.GetBool());
			}
			else if (setting.IsName("NormalizeLineEndings"))
			{
				if (setting.IsQuery())
				{
					return GetNormalizeLineEndings().ToString();
				}
				SetNormalizeLineEndings(setting.GetBool());
			}
			else if (setting.IsName("ReadFromProgressEvent"))
			{
				if (setting.IsQuery())
				{
					return GetReadFromProgressEvent().ToString();
				}
				SetReadFromProgressEvent(setting.GetBool());
			}
			else if (setting.IsName("WriteToProgressEvent"))
			{
				if (setting.IsQuery())
				{
					return GetWriteToProgressEvent().ToString();
				}
				SetWriteToProgressEvent(setting.GetBool());
			}
			else
			{
				return base.ResolveSetting(setting);
			}
			// Every handled assignment other than Transform returns an empty string.
			return "";
		}
	}
}
