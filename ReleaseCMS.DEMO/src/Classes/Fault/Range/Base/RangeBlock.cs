/*
 * Reads one worksheet row into a block: column 1 is its name, column 2 a list of fault codes and
 * column 3 dependency text, each parsed into an observable collection. Setters raise
 * PropertyChanged so bound views see when the name or a whole list is replaced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ClosedXML.Excel;
using MathCore.Annotations;
using UniversalModal.WPF.Interfaces;

namespace ReleaseCMS.DEMO.Classes.Fault.Range.Base;

public class RangeBlock : INamedElement, INotifyPropertyChanged
{
    private string _BlockName;

    [XmlIgnore]
    public string Name { get => BlockName; set => BlockName = value; }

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

    public string BlockName
    {
        get => _BlockName;
        set
        {
            _BlockName = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<int> _FaultList = new ObservableCollection<int>();
    private ObservableCollection<string> _Dependences = new ObservableCollection<string>();

    public ObservableCollection<int> FaultList
    {
        get => _FaultList;
        set
        {
            _FaultList = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<string> Dependences
    {
        get => _Dependences;
        set
        {
            _Dependences = value;
            OnPropertyChanged();
        }
    }

    public RangeBlock(IXLRow row)
    {
        BlockName = row.Cell(1).GetString();
        FaultList = new (GetCodes(row.Cell(2)));
        Dependences = new(GetDependences(row.Cell(3)));
    }

    /// <summary>
    /// Leaves the name null and both lists empty.
    /// </summary>
    public RangeBlock()
    {
    }

    /// <summary>
    /// Splits on '&amp;', trims spaces and parentheses from the ends of each part, then splits each
    /// part on '*', so "(A*B) &amp; C" gives A, B, C. Parentheses inside a '*' term stay, and an
    /// empty cell yields one empty string.
    /// </summary>
    private List<string> GetDependences(IXLCell Cell)
    {
        var split1 = Cell.GetString().Split('&').Select(d => d.Trim(' ', '(', ')'));
        List<string> result = new List<string>();
        foreach (var item in split1)
        {
            foreach (var i in item.Split('*').Select(d => d.Trim(' ')).ToArray())
            {
                result.Add(i);
            }
        }
        return result;
    }

    private List<int> GetCodes(IXLCell cell)
    {
        var splitted = cell.GetString().Split(',').Select(d => d.Trim(' '));
        List<int> FaultList = new List<int>();
        foreach (var item in splitted)
        {
            var split1 = item.Split('-');
            // A part with no '-' is a single code, and text that doesn't parse, such as "x", is
            // skipped. A part with more than one '-' is ignored, and "-3" splits into an empty
            // string and 3, so it is skipped too.
            if (split1.Length == 1)
            {
                if (int.TryParse(item, out var value))
                {
                    FaultList.Add(value);
                }
            }
            else if (split1.Length == 2)
            {
                // Non-short-circuit & runs both parses, and spaces around the numbers are
                // accepted. "5-7" adds 5, 6 and 7, a reversed range like "7-5" adds nothing, and
                // duplicates across parts are kept.
                if (int.TryParse(split1[0], out var v1) & int.TryParse(split1[1], out var v2))
                {
                    for (int i = v1; i <= v2; i++)
                    {
                        FaultList.Add(i);
                    }
                }
            }
        }

        return FaultList;
    }
}
