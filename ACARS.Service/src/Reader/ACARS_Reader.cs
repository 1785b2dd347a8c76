using System.Text;
using ACARS.Service.Entities;

using MathCore.Annotations;

namespace ACARS.Service.Reader;

/// <summary>Класс чтения АРМС данных</summary>
public class ACARS_Reader
{
    #region Константы старта и конца сообщения АРМС

    /// <summary>Символ начала сообщения АРМС</summary>
    public const char start_Message = '\x02';

    /// <summary>Символ конца сообщения АРМС</summary>
    public const char end_Message = '\x03';

    #endregion

    /// <summary>Поток ввода данных</summary>
    private readonly Stream BaseStream;

    /// <summary>Сообщения АРМС</summary>
    public IEnumerable<AcarsMessage> Messages;

    /// <summary>Заголовок АРМС сообщения</summary>
    public readonly byte[] Header = new byte[3];

    /// <summary>Инициализация нового экземпляра <see cref="ACARS_Reader"/></summary>
    /// <param name="stream">Поток ввода данных</param>
    public ACARS_Reader(Stream stream) { BaseStream = stream; }

    /// <summary>Начать чтение</summary>
    public void Read()
    {
        // The whole stream is loaded into memory first, because message boundaries are found by
        // scanning byte positions.
        var all = BaseStream.ReadToEnd();

        // Each tuple holds the start (the byte after the start marker) and the end (the index of
        // the end marker). The end stays 0 until a matching end marker is seen.
        var byte_messages = new List<(int a, int b)>();

        var counter = 0;
        all.ForEach(c =>
        {
            if (c == start_Message) byte_messages.Add((counter + 1, 0));
            // An end marker before any start marker is skipped. A second end marker overwrites
            // the end of the same message.
            if (c == end_Message && byte_messages.Count > 0) byte_messages[^1] = (byte_messages[^1].a, counter);
            counter++;
        });

        // Take(b - a) gets a negative count when no end marker followed a start, and that yields
        // an empty string. The AcarsMessage constructor below rejects empty strings by throwing.
        var collections = byte_messages
           .Select(m => all.Skip(m.a).Take(m.b - m.a).Select(nc => (char)nc))
           .Select(m => m.Aggregate(new StringBuilder(), (sb, s) => sb.Append(s)))
           .Select(header => header.ToString());

        var list = collections.ToList();

        Messages = list
           .Select(m => new AcarsMessage(m))
           .ToArray();
    }


    /// <summary>Сформировать строковое сообщение полученные байты без нулей</summary>
    /// <param name="data">Набор считанных байт</param>
    /// <returns>Строковое сообщение</returns>
    [NotNull]
    public static string GetStringValue([NotNull] IEnumerable<byte> data) => new(data.Select(nc => (char)nc).ToArray());

    /// <summary>Разделение сообщения на части по правилам</summary>
    public static IEnumerable<string> SplitMessages(string data)
    {
        var builder = new StringBuilder();
        foreach (var current in data)
        {
            // A part is emitted only when builder already holds text. For example, "#A@B" yields
            // "#A" and then "@B", and a leading marker never produces an empty part.
            if ((current == '#' || current == '@') && builder.ToString() is { Length: > 0 } message)
            {
                yield return message;
                builder = new StringBuilder();
            }

            builder.Append(current);
        }

        // The INCOMPLETE tag is stripped only from the last part, and a part left blank by
        // stripping is not returned.
        var lastMessage = builder.ToString()?.Replace("INCOMPLETE", string.Empty);
        if (!string.IsNullOrWhiteSpace(lastMessage))
            yield return lastMessage;
    }
}
