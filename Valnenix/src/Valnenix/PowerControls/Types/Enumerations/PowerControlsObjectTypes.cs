/*
 * Bit flags naming the kinds of child objects, combined with | into one request value. Aliases
 * reuse existing bits instead of adding new ones.
 */
using System;

namespace Valnenix.PowerControls.Types.Enumerations
{
    /// <summary>Which kinds of children a caller asks a node for. Item kinds are bits 0x20/0x40/0x80.</summary>
    [Flags]
    public enum PowerControlsObjectTypes
    {
        None = 0,
        Site = 0x1,
        Subsite = 0x2,
        List = 0x4,
        HiddenList = 0x8,
        Folder = 0x10,
        Item = 0x20,
        HiddenItem = 0x40,
        ItemInHiddenList = 0x80,
        HiddenFolder = 0x100,
        FolderInHiddenList = 0x200,
        File = 0x400,
        TypeChildTaskList = 0x800,
        Content = 0x1000,
        DataStore = 0x2000,
        TableCollection = 0x4000,
        IMPORTDEFINITION = 0x8000,
        PowerControlsListItemBasic = 0x10000,
        /// <summary>
        /// Web, TypeFile, Folders and ListFolders add no bits, so a value matching one of them also
        /// matches the member it aliases.
        /// </summary>
        Web = Subsite,
        TypeFile = File,
        Folders = Folder,
        ListFolders = Folder,
        /// <summary>
        /// Equals 0x4 | 0x8 = 0xC.
        /// </summary>
        AllLists = List | HiddenList,
        AllHiddenLists = HiddenList,
        /// <summary>
        /// Every bit set, so each kind is included.
        /// </summary>
        AllObjectTypes = ~0
    }
}
