/*
 * Holds one rule that links a CAS message to a cause fault in a named system, optionally to a
 * secondary fault, plus a Fim text. A rule is either read from a spreadsheet row or edited through
 * its properties. Map makes a property-by-property copy. IsValidRequaredData checks the same three
 * fields that are marked Required.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MathCore.ViewModels;
using ClosedXML.Excel;

namespace ReleaseCMS.DEMO.Classes.Fault.Range.Base;
/// <summary>
/// Ценность дефекта
/// </summary>
[Serializable]
public class RangePractics : ViewModel
{
    private int _Id;
    private string _CAS;
    private string _SecondarySystemName;
    private int? _SecondaryFaultId;
    private string _CauseSystemName;
    private int? _CauseFaultId;
    private string _Fim;

    public RangePractics() : base(true) { }

    public RangePractics(IXLRow Row) : base(true)
    {
        // Columns 1 to 7 are fixed: id, CAS, secondary system, secondary fault id, cause system,
        // cause fault id and Fim. Numbers that fail to parse leave Id at 0 and the fault ids null.
        if (Int32.TryParse(Row.Cell(1).GetString(), out var id))
            Id = id;
        // CAS and system names are trimmed and upper-cased, so " eng fail " becomes "ENG FAIL";
        // Fim is only trimmed.
        CAS = Row.Cell(2).GetString()?.Trim()?.ToUpper();

        SecondarySystemName = Row.Cell(3).GetString()?.Trim()?.ToUpper();
        if (Int32.TryParse(Row.Cell(4).GetString(), out var SecondaryFaultId))
            this.SecondaryFaultId = SecondaryFaultId;

        CauseSystemName = Row.Cell(5).GetString()?.Trim()?.ToUpper();
        if (Int32.TryParse(Row.Cell(6).GetString(), out var CauseFaultId))
            this.CauseFaultId = CauseFaultId;

        Fim = Row.Cell(7).GetString()?.Trim();
    }

    /// <summary>Идентификатор</summary>
    public int Id { get => _Id; set => Set(ref _Id, value); }

    /// <summary>
    /// CAS сообщение
    /// </summary>
    [Required]
    public string CAS { get => _CAS; set => Set(ref _CAS, value); }

    /// <summary>
    /// Имя вторичной системы
    /// </summary>
    public string SecondarySystemName { get => _SecondarySystemName; set => Set(ref _SecondarySystemName, value); }
    /// <summary>
    /// Идентификатор вторичного дефекта
    /// </summary>
    public int? SecondaryFaultId { get => _SecondaryFaultId; set => Set(ref _SecondaryFaultId, value); }
    /// <summary>
    /// Имя системы источника дефекта
    /// </summary>
    [Required]
    public string CauseSystemName { get => _CauseSystemName; set => Set(ref _CauseSystemName, value); }
    /// <summary>
    /// Идентификатор первичного дефекта
    /// </summary>
    [Required]
    public int? CauseFaultId { get => _CauseFaultId; set => Set(ref _CauseFaultId, value); }

    public string Fim { get => _Fim; set => Set(ref _Fim, value); }

    /// <summary>
    /// Returns a new object, so editing the copy leaves the source unchanged.
    /// </summary>
    public RangePractics Map() => new RangePractics()
    {
        Id = Id,
        CAS = CAS,
        SecondaryFaultId = SecondaryFaultId,
        SecondarySystemName = SecondarySystemName,
        CauseFaultId = CauseFaultId,
        CauseSystemName = CauseSystemName,
        Fim = Fim,
    };

    /// <summary>
    /// A blank CAS, a blank cause system name or a null cause fault id makes the rule invalid. The
    /// secondary fields and Fim are optional.
    /// </summary>
    public bool IsValidRequaredData()
    {
        return CAS.IsNotNullOrWhiteSpace()
            && CauseFaultId != null
            && CauseSystemName.IsNotNullOrWhiteSpace();
    }
}
