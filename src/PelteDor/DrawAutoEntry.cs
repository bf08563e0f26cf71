/*
 * Entry of the automatic drawing: it holds the one command set the command tabs are built from.
 * IsDirty marks that the project in memory has changed under the commands (a project was opened
 * or reloaded), so their state has to be rebuilt before the next use.
 */
namespace PelteDor.Form
{
    public static class DrawAutoEntry
    {
        public static DrawAutoCommands SingletonCommands { get; } = new DrawAutoCommands();
    }

    public class DrawAutoCommands
    {
        public bool IsDirty { get; set; }
    }
}
