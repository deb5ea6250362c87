/*
 * Accumulates state for one run of a process: object counts at the start and after copying,
 * per-status failure tallies at data store, table collection and table level, the completion
 * outcome, and three begin counters. OnProcessBegin and OnProcessCompleted take their values from
 * event arguments. Clear returns everything to its starting state, so one instance can be reused
 * across runs.
 */
using System;
using System.Collections.Generic;
using Valnenix.PowerControls.Types.SQL.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{
   public class SqlProcessManagerInfo
   {
	  private Dictionary<SqlProcessStatus, int> dataStoreFailures = new Dictionary<SqlProcessStatus, int>();
	  private Dictionary<SqlProcessStatus, int> tableCollectionFailures = new Dictionary<SqlProcessStatus, int>();
	  private Dictionary<SqlProcessStatus, int> tableFailures = new Dictionary<SqlProcessStatus, int>();

	  public SqlProcessManagerInfo()
	  {
		 // The auto-property initializers have already run before this body, so both ObjectCounts
		 // instances exist when Clear calls Reset on them.
		 Clear();
	  }

	  public void Clear()
	  {
		 InitialObjectCounts.Reset();
		 CopiedObjectCounts.Reset();

		 dataStoreFailures.Clear();
		 tableCollectionFailures.Clear();
		 tableFailures.Clear();

		 CompletedException = null;
		 Canceled = false;
		 UserState = null;

		 TableBegin = 0;
		 TableCollectionBegin = 0;
		 DataStoreBegin = 0;
	  }

	  public void OnProcessCompleted(ProcessCompletedArgs args)
	  {
		 CompletedException = args.Error;
		 Canceled = args.Cancelled;
		 UserState = args.UserState;
	  }

	  public void OnProcessBegin(ProcessBeginArgs args)
	  {
		 InitialObjectCounts = args.Counts;
	  }


	  public ObjectCounts InitialObjectCounts { get; set; } = new ObjectCounts();
	  public ObjectCounts CopiedObjectCounts { get; set; } = new ObjectCounts();

	  /// <summary>
	  /// Only getters are exposed, yet callers can add and change entries in these dictionaries;
	  /// Clear empties them in place rather than replacing them.
	  /// </summary>
	  public Dictionary<SqlProcessStatus, int> DataStoreFailures { get { return dataStoreFailures; } }
	  public Dictionary<SqlProcessStatus, int> TableCollectionFailures { get { return tableCollectionFailures; } }
	  public Dictionary<SqlProcessStatus, int> TableFailures { get { return tableFailures; } }

	  public Exception CompletedException { get; set; }
	  public bool Canceled { get; set; }
	  public object UserState { get; set; }

	  public int TableBegin { get; set; }
	  public int TableCollectionBegin { get; set; }
	  public int DataStoreBegin { get; set; }
   }
}
