/*
 * The four states the program can be in, one at a time.
 */
namespace ReleaseCMS.DEMO.Entities.Enums;
public enum ProgramState
{
    IDE,
    Reading,
    Exporting,
    Configuring
}
