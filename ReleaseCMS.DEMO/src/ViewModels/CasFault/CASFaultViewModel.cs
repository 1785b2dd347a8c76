/*
 * Defines a read-only row shape so CAS records and faults can be shown through one type. Each
 * subclass maps its own record onto these columns, and Item returns the underlying headered
 * record.
 */
using System;
using ReleaseCMS.DEMO.Interfaces;

namespace ReleaseCMS.DEMO.ViewModels.CasFault;

public abstract class CASFaultViewModel
{
    public abstract string ItemType { get; }
    public abstract IHeaderedInfo Item { get; }
    public abstract int ID { get; }
    public abstract DateTime Time { get; }
    public abstract string LegID { get; }
    public abstract string TailNumber { get; }
    public abstract string Takeoff { get; }
    public abstract string Landing { get; }
    public abstract string ATA { get; }
    public abstract string FaultID { get; }
    public abstract string FailText { get; }
}
