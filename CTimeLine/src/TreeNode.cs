/*
 * Provides a bindable tree item for the camera picker. Setting selected passes the value on
 * recursively to every child node, and both selected and node_name raise PropertyChanged only when
 * their value actually changes.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace CTimeLine
{
    public class TreeNode : INotifyPropertyChanged
    {
        public TreeNode()
        {
            // nodes starts as an empty collection, so the tree builders can add children right
            // away.
            nodes = new ObservableCollection<TreeNode>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private bool _selected;
        public bool selected
        {
            set
            {
                if (this._selected != value)
                {
                    this._selected = value;
                    // Children are updated before PropertyChanged is raised, so a whole subtree
                    // changes for a single assignment.
                    if (nodes != null)
                    {
                        foreach (TreeNode cal in nodes)
                        {
                            cal.selected = value;
                        }
                    }
                    NotifyPropertyChanged("selected");
                }
            }
            get
            {
                return this._selected;
            }
        }

        public int dev_id { set; get; }

        public int cam_id { set; get; }
        
        private string _node_name;
        public string node_name
        {
            set
            {
                if (this._node_name != value)
                {
                    this._node_name = value;
                    NotifyPropertyChanged("node_name");
                }
            }
            get
            {
                return this._node_name;
            }
        }
        public string icon_path { set; get; }

        public ObservableCollection<TreeNode> nodes { set; get; }
    }
}
