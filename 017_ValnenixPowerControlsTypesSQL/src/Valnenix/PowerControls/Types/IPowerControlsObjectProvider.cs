/*
 * Declares a node container that returns its child nodes as a list, adds nodes, and removes them
 * either by object or by string key.
 */
using System.Collections.Generic;

namespace Valnenix.PowerControls.Types
{
    public interface IPowerControlsObjectProvider
    {
        List<IPowerControlsObject> GetChildNodes();
        void AddNode(IPowerControlsObject pCObject);
        void RemoveNode(IPowerControlsObject pCObject);
        void RemoveNode(string key);
    }
}
