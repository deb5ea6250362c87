using System;

namespace Valnenix.PowerControls.Types
{
    /// <summary>A grid column: its key name, header text and value type.</summary>
    public class ColumnInfo
    {
        public string name;
        public string displayName;
        public Type type;
        public ColumnInfoFlags flags;

        public ColumnInfo(string name, string displayName, Type type)
        {
            this.name = name;
            this.displayName = displayName;
            this.type = type;
        }

        public ColumnInfo(string name, string displayName, Type type, ColumnInfoFlags flags)
            : this(name, displayName, type)
        {
            this.flags = flags;
        }
    }

    /// <summary>What a grid column holds: a list field, and its database type.</summary>
    [Flags]
    public enum ColumnInfoFlags
    {
        None = 0,
        IsAField = 0x1,
        DataType_Bit = 0x10,
        DataType_DateTime = 0x20,
        DataType_Float = 0x40,
        DataType_Int = 0x80,
        DataType_NText = 0x100,
        DataType_NVarChar = 0x200,
        DataType_SQLVariant = 0x400,
        DataType_UniqueIdentifier = 0x800
    }
}
