/*
 * Turns one worksheet into a named set of RangeBlock entries and raises change notifications for
 * data binding. The sheet constructor chains to the parameterless one, so the collection exists
 * before GetDataFromExcel fills it. That method takes the identifier from the sheet name and
 * appends one block for each used row after the first. Name and Rename forward to AtaName.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ClosedXML.Excel;
using MathCore.Annotations;
using UniversalModal.WPF.Interfaces;

namespace ReleaseCMS.DEMO.Classes.Fault.Range.Base;

public class RangeAtaLogic : INamedElement, INotifyPropertyChanged
{
    public string _AtaName;

    public RangeAtaLogic(IXLWorksheet sheet) : this()
    {
        GetDataFromExcel(sheet);

    }

    private ObservableCollection<RangeBlock> _RangeLogics = new ObservableCollection<RangeBlock>();
    public RangeAtaLogic()
    {
    }

    public ObservableCollection<RangeBlock> RangeLogics
    {
        get => _RangeLogics;
        set
        {
            _RangeLogics = value;
            OnPropertyChanged();
        }
    }

    public string AtaName
    {
        get => _AtaName;
        set
        {
            _AtaName = value;
            OnPropertyChanged();
        }
    }

    public void GetDataFromExcel(IXLWorksheet sheet)
    {
        if (sheet is null)
            throw new ArgumentNullException(nameof(sheet), "Sheet can't be null");
        // Strips any leading or trailing Latin or Cyrillic A and T characters and spaces, so sheet
        // "ATA21" or "ATA 21" gives "21".
        AtaName = sheet.Name.Trim('A', 'T', 'А', 'Т', ' ');
        foreach (var row in sheet.RowsUsed())
        {
            // Row 1 is treated as a header. Rows are appended without clearing, so a second call
            // adds to the blocks already present.
            if (row.RowNumber() == 1) continue;
            RangeLogics.Add(new RangeBlock(row));
        }
    }

    /// <summary>
    /// Kept out of XML because it only mirrors AtaName, so the value is not written a second time.
    /// </summary>
    [XmlIgnore]
    public string Name { get => AtaName; set => AtaName = value; }

    public bool Rename(string NewName)
    {
        Name = NewName;
        return true;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string PropertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
    }
}
