/*
 * Modifies a PCL-XL/XPS job stream by passing it through a native parser set to modification mode
 * with rendering turned off. Initialize opens a parser instance, registers WriteModifiedBuffer as
 * the native output callback and applies finishing options as parser parameters. Bytes written
 * through WriteOutput go to ParserApi.ProcessData, and the parser hands modified bytes back
 * through the callback, which forwards them to writeOutput. Flush drains the parser before the
 * base flush, and Dispose releases the GC handle and closes the parser.
 */
using System.Runtime.InteropServices;
using LegacyParser;
using Spooler.Domain;
using Spooler.JobModification.HeaderModification;
using Microsoft.Extensions.Logging;
using Spooler.JobModification.XcptModification;
using Spooler.Options;

namespace Spooler.JobModification;

internal class PclXpsJobModifier : JobModifier
{
    /// <summary>
    /// Keeping the delegate in a field holds it reachable for as long as native code keeps the
    /// function pointer built from it.
    /// </summary>
    private ParserApi.ModDeviceFilterCallback? callback;
    /// <summary>
    /// This handle pins no memory; it gives a stable IntPtr for this instance to pass as callback
    /// context, and Dispose frees it.
    /// </summary>
    private GCHandle instanceHandle;

    private nint parserHandle = IntPtr.Zero;
    public PclXpsJobModifier(
        IOptionsModifiedMonitor<JobDeliveryOptions> jobDeliveryOptionsMonitor,
        IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
        IHeaderModifier headerModifier,
        IXcptModifier xcptModifier,
        ILogger<PclXpsJobModifier> logger)
        : base(jobDeliveryOptionsMonitor, spoolerOptionsMonitor, headerModifier, xcptModifier, logger)
    {
    }

    protected override Stream Initialize(Stream jobData)
    {
        instanceHandle = GCHandle.Alloc(this);

        logger.LogInformation("Initializing Parser for modification version {ParserVersion}, font path {FontPath}.",
            ParserApi.GetParserVersion(), ParserApi.FontPath);
        ParserReturnCode initStatus = default;
        // Negative status codes are failures; zero and positive codes are accepted.
        parserHandle = ParserApi.ParserInit(ParserApi.FontPath, null, out initStatus);

        if (initStatus < 0)
        {
            throw new ApplicationException($"Failed to initialize Parser with error {initStatus}.");
        }

        //turn off rendering
        if (!ParserApi.SetOutputDevice(parserHandle, "none"))
        {
            throw new ApplicationException("Failed to set output device.");
        }

        if (!ParserApi.SetParam(parserHandle, ParserParamType.Generic, "render", "0"))
        {
            throw new ApplicationException("Failed to turn the rendering off.");
        }

        //turn on modification processing in Parser
        if (!ParserApi.SetMode(parserHandle, false, true))
        {
            throw new ApplicationException("Failed to initialize Parser for modification.");
        }

        // The callback is registered before finishing options are set and before base
        // initialization, so the parser has an output target before any data is processed.
        callback = WriteModifiedBuffer;
        IntPtr callbackPtr = Marshal.GetFunctionPointerForDelegate(callback);
        if (!ParserApi.SetModifierStreamCallback(parserHandle, callbackPtr, GCHandle.ToIntPtr(instanceHandle)))
        {
            throw new ApplicationException("Failed to set modification callback.");
        }

        //apply finishing options that can be handled by built-in PCL-XL modification library
        SetFinishingOptinos(request.PrintJob.FinishingOptions);

        return base.Initialize(jobData);
    }

    /// <summary>
    /// Side values that are neither simplex nor duplex set no duplex parameter.
    /// CopiesCount.ToString() on a set nullable gives just the number, for example "3".
    /// </summary>
    private void SetFinishingOptinos(FinishingOptions finishingOptions)
    {
        if (finishingOptions.Side.IsSimplex())
        {
            SetFinishingOption("duplex", "off");
        }
        else if (finishingOptions.Side.IsDuplex())
        {
            // DuplexLongEdge maps to "horizontal"; any other duplex value maps to "vertical".
            SetFinishingOption("duplex", finishingOptions.Side == SideFinishingOption.DuplexLongEdge ? "horizontal" : "vertical");
        }

        if (finishingOptions.ForceBw)
        {
            SetFinishingOption("colorspace", "grayscale");
        }

        if (finishingOptions.Watermark != null)
        {
            SetWatermark(finishingOptions.Watermark);
        }

        if (finishingOptions.CopiesCount.HasValue)
        {
            SetFinishingOption("copies", finishingOptions.CopiesCount.ToString());
        }
    }

    /// <summary>
    /// This runs on the native parser's output path. It copies bufferLength bytes out of native
    /// memory before forwarding them, and it catches every exception, so a failure is logged and
    /// returned as false and never thrown into the native caller.
    /// </summary>
    private bool WriteModifiedBuffer(nint ptrBuffer, uint bufferLength, nint parserInstanceHandle)
    {
        try
        {
            byte[] buffer = new byte[bufferLength];
            Marshal.Copy(ptrBuffer, buffer, 0, buffer.Length);
            writeOutput(buffer);

            return true;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to print modified data buffer.");
        }

        return false;
    }

    private void SetFinishingOption(string finishingOption, string value)
    {
        logger.LogInformation("Setting finishing option {FinishingOption} to [{FinishingOptionValue}].",finishingOption, value);
        SetParam(finishingOption, value);
    }

   private void SetParam(string name, string value)
    {
        if (!ParserApi.SetParam(parserHandle, ParserParamType.Modifier, name, value))
        {
            throw new ApplicationException($"Failed to set modification parameter {name} value {value}.");
        }
    }

    private void SetWatermark(Domain.Watermark watermark)
    {
        logger.LogInformation("Setting watermark {Watermark}.", watermark);
        SetParam("watermark", "text");
        SetParam("watermark.text.string", watermark.Text);
        // The range drops the first character. For example, "#FF0000" becomes "FF0000".
        SetParam("watermark.text.color", watermark.Color[1..]); //cut off # prefix
        SetParam("watermark.text.fontsize", watermark.FontSize.ToString());
        SetParam("watermark.text.align", watermark.Position.ToParserParameter());
        SetParam("watermark.text.rotation", watermark.Rotation.ToString());
    }

    protected override void WriteOutput(byte[] buffer)
    {
        // Any status other than Continue, including a normal end status, throws.
        ParserReturnCode status = ParserApi.ProcessData(parserHandle, buffer, buffer.Length);
        if (status != ParserReturnCode.Continue)
        {
            throw new ApplicationException($"Failed to process data in Parser. Error: {status}.");
        }
    }

    public override void Flush()
    {
        // Drains output still buffered in the parser through the callback before the base flush.
        ParserApi.FlushData(parserHandle);
        base.Flush();
    }

    public override void Dispose()
    {
        if (instanceHandle.IsAllocated)
        {
            instanceHandle.Free();
        }

        // If the parser was never opened or is already closed, this returns before base.Dispose.
        if (parserHandle == IntPtr.Zero)
        {
            return;
        }
        logger.LogDebug("Closing Parser.");

        ParserApi.ParserClose(parserHandle);

        // Zeroing the handle makes a repeated Dispose return at the check above.
        parserHandle = IntPtr.Zero;
        base.Dispose();
    }
}
