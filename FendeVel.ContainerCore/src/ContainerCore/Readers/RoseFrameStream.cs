/*
 * Maps each position of the plain-subframe view to the source by skipping the 4-byte header before
 * every subframe of FrameBytes bytes. Each read chunk sets the source position itself, so the
 * source's own position does not matter. Disposing this stream also disposes the source.
 */
using System;
using System.IO;

namespace FendeVel.ContainerCore.Readers;

/// <summary>
/// Read-only view of a Rose recording, in which two extra words stand before every subframe, as a
/// file of plain subframes: positions, length and reads skip the extra words.
/// </summary>
internal sealed class RoseFrameStream(Stream Source, Int32 FrameBytes) : Stream
{
    private const Int32 __ExtraBytes = 4;

    private Int64 _Position;

    /// <summary>
    /// Example with FrameBytes 512: view position 1000 is subframe 1 at offset 488, so the source
    /// position is 1*516 + 4 + 488 = 1008.
    /// </summary>
    private Int64 SourcePosition(Int64 Position) => Position / FrameBytes * (FrameBytes + __ExtraBytes) + __ExtraBytes + Position % FrameBytes;

    public override Boolean CanRead => true;
    public override Boolean CanSeek => true;
    public override Boolean CanWrite => false;

    /// <summary>
    /// Each whole source frame gives FrameBytes bytes. A trailing partial frame gives the bytes
    /// past its header, or 0 if only header bytes remain. Example: a 1040-byte source with
    /// FrameBytes 512 gives 2*512 + max(0, 8-4) = 1028.
    /// </summary>
    public override Int64 Length => Source.Length / (FrameBytes + __ExtraBytes) * FrameBytes
        + Math.Max(0, Source.Length % (FrameBytes + __ExtraBytes) - __ExtraBytes);

    public override Int64 Position { get => _Position; set => _Position = value; }

    public override Int32 Read(Byte[] Buffer, Int32 Offset, Int32 Count)
    {
        var total = 0;
        while (Count > 0)
        {
            Source.Position = SourcePosition(_Position);
            // The count is capped at the bytes left in the current subframe, so the next pass
            // re-seeks past the following header.
            var read = Source.Read(Buffer, Offset, (Int32)Math.Min(Count, FrameBytes - _Position % FrameBytes));
            // A source read of 0 ends the loop at the end of the data and returns the bytes
            // gathered so far.
            if (read <= 0) break;
            _Position += read;
            Offset += read;
            Count -= read;
            total += read;
        }
        return total;
    }

    /// <summary>
    /// Only moves the view position. End is relative to the computed Length.
    /// </summary>
    public override Int64 Seek(Int64 Offset, SeekOrigin Origin) => _Position = Origin switch
    {
        SeekOrigin.Begin => Offset,
        SeekOrigin.Current => _Position + Offset,
        _ => Length + Offset,
    };

    protected override void Dispose(Boolean Disposing)
    {
        if (Disposing) Source.Dispose();
        base.Dispose(Disposing);
    }

    public override void Flush() { }
    public override void SetLength(Int64 Value) => throw new NotSupportedException();
    public override void Write(Byte[] Buffer, Int32 Offset, Int32 Count) => throw new NotSupportedException();
}
