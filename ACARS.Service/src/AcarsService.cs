using ACARS.Service.Enums;
using ACARS.Service.Reader;

namespace ACARS.Service;

/// <summary>Интерфейс сервиса работы с данными АРМС</summary>
public interface IAcarsReaderService
{
    /// <summary>Чтение данных АРМС из сетевой папки</summary>
    /// <param name="FilePath">Путь сетевой папки с беспроводными данными АРМС</param>
    /// <returns>Коллекция сообщений АРМС ГРАЧ и АПЧ</returns>
    Task<IEnumerable<Entities.AcarsMessage>> ReadAcarsData(string FilePath);
}

/// <summary>
/// Reads one dump file from the given path and keeps only the message types that are parsed
/// further.
/// </summary>
public class AcarsReaderService : IAcarsReaderService
{
    /// <summary>Чтение данных АРМС из сетевой папки</summary>
    /// <param name="FilePath">Путь сетевой папки с беспроводными данными АРМС</param>
    /// <returns>Коллекция сообщений АРМС ГРАЧ и АПЧ</returns>
    public async Task<IEnumerable<Entities.AcarsMessage>> ReadAcarsData(string FilePath)
    {
        // The stream is disposed when the method returns. Read fully buffers the data before that,
        // so the returned messages do not depend on the open file.
        await using var file = File.OpenRead(FilePath);

        var acarsReader = new ACARS_Reader(file);

        acarsReader.Read();

        // Messages whose body type could not be parsed have Type UNKNOWN, and frames of fewer than four rows
        // no Message: both are dropped here.
        return acarsReader.Messages
           .Where(m => m.Message?.Type is AcarsMessageTypeEnum.CFR or AcarsMessageTypeEnum.CLR);
    }
}
