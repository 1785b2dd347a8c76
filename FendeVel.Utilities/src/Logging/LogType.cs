/*
 * Kinds a log entry can have; entries the indexer adds take Information.
 */
namespace FendeVel.Utilities.Logging;

public enum LogType
{
    Debug,
    Information,
    Warning,
    Error,
}
