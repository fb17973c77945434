using System;
using System.Collections.ObjectModel;

namespace JSD60Lib.Model {
    /// <summary> 
    /// a collection of groups
    /// </summary>
    [Serializable]
    public class GroupCollection : ObservableCollection<Group>, ICloneable {
        
        
        /// <summary>
        /// default constructor
        /// </summary>
        public GroupCollection() {
        }

        #region ICloneable Members

        /// <summary>
        /// Clone collection
        /// </summary>
        /// <returns>Cloned instance</returns>
        public object Clone() {
            // Each group is copied with the Group copy constructor, so the clone does not share
            // Group objects with the original.
            GroupCollection clone = new GroupCollection();
            foreach (Group grp in this) {
                clone.Add(new Group(grp));
            }
            return clone;
        }

        #endregion
    }
}
