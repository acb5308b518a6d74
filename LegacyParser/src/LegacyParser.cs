/*
 * Wraps one native parser handle, which is opened in the constructor and closed by Dispose. Parse
 * and Render both configure an output device through the handle. They then push the input stream
 * to the native side in fixed-size chunks until it stops asking for data or the stream ends, and
 * they flush only in the second case. Parse then walks the native page list, while Render writes a
 * first-page image to a file. Both release the library's static shared data when they finish,
 * including on failure.
 */
namespace LegacyParser
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;

    public class LegacyParser : ILegacyParser
    {
        /// <summary>
        /// Chunk size for each ProcessData call: a 10,000-byte stream is sent as 4096, 4096 and
        /// 1808 bytes.
        /// </summary>
        private const int bufferSize = 4096;

        private const string previewFormat = "png";

        private const uint previewPageNumber = 1u;

        /// <summary>
        /// Native handle from ParserInit. Dispose sets it back to zero, which makes repeated
        /// Dispose calls do nothing.
        /// </summary>
        private nint parserHandle;

        public LegacyParser()
        {
            this.Initialize();
        }

        /// <summary>
        /// Because this is an iterator, none of the body runs until enumeration starts. Device
        /// setup failures therefore throw from the first MoveNext rather than from the call, and
        /// the finally block runs when enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<PageProperties> Parse(Stream input)
        {
            if (!SetOutputDevice("none"))
            {
                throw new ApplicationException("Could not set device Output");
            }

            if (!SetParam("cmykicc", GetAbsoluteIccFilePath(), ParserParamType.Device))
            {
                throw new ApplicationException("Could not set cmykicc parameters");
            }

            try
            {
                var buffer = new byte[bufferSize];

                int bytesRead;
                var processingStatus = ParserReturnCode.Continue;
                // Stops as soon as the status leaves Continue or Read returns 0. Any status other
                // than Continue or PageLimitReached throws, so the loop ends normally only when
                // the stream runs out or the page limit is hit.
                while (processingStatus == ParserReturnCode.Continue && (bytesRead = input.Read(buffer, 0, bufferSize)) > 0)
                {
                    processingStatus = this.ProcessData(buffer, bytesRead);
                    if (ParserApi.IsParserErrorCode(processingStatus))
                    {
                        throw new ApplicationException($"Parse fail: {processingStatus}");
                    }
                }

                // Flushes only when the stream ran out while the parser still wanted data; after
                // PageLimitReached nothing is flushed.
                if (processingStatus == ParserReturnCode.Continue)
                {
                    this.Flush();
                }

                // A new object is needed for each page because the native call fills its fields
                // through out parameters. Reusing one object would overwrite pages already yielded
                // to the caller.
                var page = new PageProperties();
                var pointerToStruct = ParserApi.GetFirstPageProperties(this.parserHandle, page);
                // The pointer returned for one page is passed back to fetch the next. A zero
                // pointer ends the list, so a job with no pages yields nothing.
                while (pointerToStruct != IntPtr.Zero)
                {
                    yield return page;

                    page = new PageProperties();
                    pointerToStruct = ParserApi.GetNextPageProperties(this.parserHandle, pointerToStruct, page);
                }
            }
            finally
            {
                // Runs after the last page is fetched, when an exception is thrown, or when the
                // caller stops enumerating early.
                ParserApi.FreeStaticSharedData();
            }
        }

        public void Render(Stream input, string outputPath, int dpi)
        {
            // Set device to Output.
            if (!SetOutputDevice(previewFormat))
            {
                throw new ApplicationException("Could not set device Output.");
            }

            // Set output file
            if (!SetParam("outfile", outputPath, ParserParamType.Device))
            {
                throw new ApplicationException("Could not set output file.");
            }

            // Set page limit to 1 to render only first page
            if (!SetPageLimit(previewPageNumber))
            {
                throw new ApplicationException("Could not set page limit.");
            }

            // Set Dpi
            if (!SetParam("dpi", dpi.ToString(), ParserParamType.Device))
            {
                throw new ApplicationException("Could not set DPI.");
            }

            try
            {
                var buffer = new byte[bufferSize];

                int bytesRead;
                var processingStatus = ParserReturnCode.Continue;
                while ((processingStatus == ParserReturnCode.Continue) && ((bytesRead = input.Read(buffer, 0, bufferSize)) > 0))
                {
                    processingStatus = this.ProcessData(buffer, bytesRead);
                    if (ParserApi.IsParserErrorCode(processingStatus))
                    {
                        throw new ApplicationException($"Parse fail: {processingStatus}");
                    }
                }

                if (processingStatus == ParserReturnCode.Continue)
                {
                    this.Flush();
                }
            }
            finally
            {
                ParserApi.FreeStaticSharedData();
            }
        }

        public void Dispose()
        {
            if (this.parserHandle == IntPtr.Zero)
            {
                return;
            }

            ParserApi.ParserClose(this.parserHandle);
            this.parserHandle = IntPtr.Zero;
        }

        private void Initialize()
        {
            // No font map is given, and the font directory comes from ParserApi.FontPath. Any
            // negative return code throws, so the constructor fails.
            this.parserHandle = ParserApi.ParserInit(ParserApi.FontPath, null, out var returnCode);
            if (returnCode < 0)
            {
                throw new ApplicationException($"Initialization error: {returnCode}");
            }
        }

        private static string GetAbsoluteIccFilePath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EuroscaleCoated.icc");
        }

        private bool SetOutputDevice(string outputFormat)
        {
            return ParserApi.SetOutputDevice(this.parserHandle, outputFormat);
        }

        /// <summary>
        /// Device is the default category, and every call in this class relies on it.
        /// </summary>
        private bool SetParam(string name, string value, ParserParamType type = ParserParamType.Device)
        {
            return ParserApi.SetParam(this.parserHandle, type, name, value);
        }

        private bool SetPageLimit(uint pageCountLimit)
        {
            return ParserApi.SetPageLimit(this.parserHandle, pageCountLimit);
        }

        private ParserReturnCode ProcessData(byte[] buffer, int bufferLength)
        {
            return ParserApi.ProcessData(this.parserHandle, buffer, bufferLength);
        }

        private void Flush()
        {
            ParserApi.FlushData(this.parserHandle);
        }
    }

    /// <summary>
    /// Plain data holder whose fields are filled one by one by ParserApi's page-property wrappers.
    /// PaperWidth and PaperHeight receive the native bitmap x and y sizes.
    /// </summary>
    public class PageProperties
    {
        public uint Copies;

        public int Dpi;

        public PageDuplex Duplex;

        public bool IsRendered;

        public int PageNumber;

        public StringBuilder PaperFormat;

        public uint PaperHeight;

        public uint PaperWidth;

        public StringBuilder ParserName;

        public double C;

        public double M;

        public double Y;

        public double K;

        public double Area;

        public double Grey;

        public bool IsColor;

        public bool IsColorSet;

        public bool IsCoverageValid;
    }
}
