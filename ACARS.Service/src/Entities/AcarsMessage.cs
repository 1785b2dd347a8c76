/*
 * Splits one raw frame into its non-blank rows and reads the first four as type, FI, DT and body,
 * also noting incomplete and QTB markers found in any row.
 */
namespace ACARS.Service.Entities;

public class AcarsMessage
{
    public AcarsMessage(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentNullException(nameof(message), "Acars message can`t be null");
        }

        Size = message.Length;
        // Rows are cut at '\r' only; Trim then drops any '\n' left at either end of a row.
        var rows = message.Split('\r').Select(m => m.Trim()).Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

        // With fewer than four rows, only Size is set and Message stays null.
        if (rows.Length >= 4)
        {
            Type = rows[0];
            FI = new FI_Acars(rows[1]);
            DT = new DT_Acars(rows[2]);
            if (rows[3].EndsWith("INCOMPLETE"))
            {
                Incomplete = true;
                // The marker is removed so the body parser never sees it as fault data.
                rows[3] = rows[3].Replace("INCOMPLETE", string.Empty);
            }

            // The OR keeps a flag already set from the fourth row.
            Incomplete |= rows.Contains(d => d.StartsWith("INCOMPLETE"));

            QTB_Count = rows.Count(d => d.StartsWith("QTB"));

            if (QTB_Count > 0) QTB = true;
     
            Message = new MessageBody(rows[3]);
        }
    }

    /// <summary>Размер АРМС сообщения</summary>
    public int Size { get; }

    /// <summary>Тип ACARS сообщения</summary>
    public string Type { get; set; }

    /// <summary>Тип полета</summary>
    public FI_Acars FI { get; set; }

    /// <summary>Дата ACARS сообщения</summary>
    public DT_Acars DT { get; set; }

    /// <summary>Точка контроля состояния</summary>
    public MessageBody Message { get; set; }

    public bool Incomplete { get; set; }

    /// <summary>Контрольный бит сообщения</summary>
    public bool QTB { get; set; }

    /// <summary>Количество контрольных битов сообщения</summary>
    public int QTB_Count { get; set; }
}
