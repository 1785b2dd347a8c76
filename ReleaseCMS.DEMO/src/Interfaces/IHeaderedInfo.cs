/*
 * Contract for items that expose a timestamp and a HeaderInfo header.
 */
using System;

using ReleaseCMS.DEMO.Classes;

namespace ReleaseCMS.DEMO.Interfaces;

public interface IHeaderedInfo
{
    DateTime Time { get; }

    HeaderInfo Header { get; }
}
