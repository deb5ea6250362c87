/*
 * A data-contract record for one recycle bin entry, holding directory, leaf name, Guid and item
 * kind, as ITargetService.CheckRecycleBinForItem returns it.
 */
using System;

using System.Runtime.Serialization;

namespace Service.Types
{
  [DataContract]
  public class RecycleBinItem
  {
    [DataMember]
    public string DirName;
    [DataMember]
    public string LeafName;
    [DataMember]
    public Guid ID;
    [DataMember]
    public SPXSPRecycleBinItemType ItemType;

    public RecycleBinItem(string dirName, string leafName, Guid id, SPXSPRecycleBinItemType itemType)
    {
      DirName = dirName;
      LeafName = leafName;
      ID = id;
      ItemType = itemType;
    }
  }
}
