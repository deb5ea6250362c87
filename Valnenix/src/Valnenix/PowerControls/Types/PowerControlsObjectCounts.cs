namespace Valnenix.PowerControls.Types
{
    /// <summary>Numbers of objects a process will work on.</summary>
    public class PowerControlsObjectCounts
    {
        public int NumberOfSqlTables { get; set; }
        public int NumberOfSqlRows { get; set; }
    }
}
