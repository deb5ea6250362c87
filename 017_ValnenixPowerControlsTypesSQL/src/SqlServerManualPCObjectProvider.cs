/*
 * Keeps a hand-built list of objects as the provider's child nodes, added and removed by callers.
 */
using System.Collections.Generic;
using System.Linq;


namespace Valnenix.PowerControls.Types.SQL
{
   public class SqlServerManualPCObjectProvider : IPowerControlsObjectProvider
   {
      List<IPowerControlsObject> _pCObjects = new List<IPowerControlsObject>();

      public List<IPowerControlsObject> GetChildNodes()
      {
         // Returns the live list rather than a copy, so later AddNode and RemoveNode calls show
         // through it.
         return _pCObjects;
      }

	  public void AddNode(IPowerControlsObject pCObject)
	  {  
		  _pCObjects.Add(pCObject);
      }

	  public void RemoveNode(IPowerControlsObject pCObject)
	  {
		 if (_pCObjects.Contains(pCObject))
		 {
			_pCObjects.Remove(pCObject);
		 }
	  }

	  public void RemoveNode(string key)
	  {
         // Only the first object with a matching key is removed; duplicates added earlier remain.
         var value = _pCObjects.FirstOrDefault(x => x.Key == key);
         if (value != null)
         {
            _pCObjects.Remove(value);
         }
	  }
   }
}
