/*
 * Progress arguments for a SQL process step, adding the step's status and a display name for the
 * object to the base arguments; row counts are optional and passed to the base unchanged.
 */
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SQL.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{
   public class SqlProcessUpdateArgs : ProcessUpdateArgs
   {
      public SqlProcessUpdateArgs(PowerControlsObjectType powerControlsObjectType, AsyncOperationInfo asyncInfo, SqlProcessStatus status, string objectDisplayName, CopyRowCounts rowCounts = null)
         : base(powerControlsObjectType, asyncInfo, rowCounts)
      {
		 SqlProcessStatus = status;
         ObjectDisplayName = objectDisplayName;
      }

      public SqlProcessStatus SqlProcessStatus { get; private set; }
      public string ObjectDisplayName { get; private set; }
   }
}
