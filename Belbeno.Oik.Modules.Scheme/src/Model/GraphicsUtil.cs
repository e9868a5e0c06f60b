/*
 * Probes whether the native Skia library can be loaded and called, by making one cheap call. It
 * turns the three typical load failures into ApiStatus values and writes their messages to the
 * console. Any other exception propagates.
 */
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.Model;

public static class GraphicsUtil
{
    public enum ApiStatus
    {
        Ok,
        DllNotFound,
        EntryPointNotFound,
        BadImageFormat
    }

    public static ApiStatus GetApiStatus()
    {
        try
        {
            // The result is discarded; the call only forces the native library to load.
            _ = SKPMColor.PreMultiply(SKColors.Black);
            return ApiStatus.Ok;
        }
        catch (DllNotFoundException e)
        {
            Console.WriteLine(e.Message);
            return ApiStatus.DllNotFound;
        }
        catch (EntryPointNotFoundException e)
        {
            Console.WriteLine(e.Message);
            return ApiStatus.EntryPointNotFound;
        }
        catch (BadImageFormatException e)
        {
            Console.WriteLine(e.Message);
            return ApiStatus.BadImageFormat;
        }
    }
}
