/*
 * Groups one record's identifiers, location, size, level, optional internal version and two
 * timestamps into a value type. Every field is internal, so code outside the assembly can neither
 * read nor set them.
 */
using System;
using System.Data.SqlTypes;

namespace Valnenix.PowerControls.Types.SharePoint
{
   public struct SharePointAttachment
   {
      internal Guid id;
      internal Guid siteId;
      internal string dirName;
      internal string leafName;
      internal int size;
      internal byte level;
      internal Guid parentId;
      internal int? internalVersion;
      internal DateTime createTime;
      internal DateTime modifiedTime;

      /// <summary>
      /// Copies each argument into the field of the same name. No argument is checked, so a null
      /// name or an empty Guid is stored as given, and internalVersion may be null.
      /// </summary>
      internal SharePointAttachment(Guid id,
        Guid siteId,
         string dirName,
         string leafName,
         int size,
         byte level,
        Guid parentId,
        int? internalVersion,
         DateTime createTime,
         DateTime modifiedTime)
      {
         this.id = id;
         this.siteId = siteId;
         this.dirName = dirName;
         this.leafName = leafName;
         this.size = size;
         this.level = level;
         this.parentId = parentId;
         this.internalVersion = internalVersion;
         this.createTime = createTime;
         this.modifiedTime = modifiedTime;
      }
   }
}
