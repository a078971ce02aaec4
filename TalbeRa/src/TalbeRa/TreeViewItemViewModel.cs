/*
 * Holds the expand and select state and the child list shared by tree node view models, and raises
 * PropertyChanged so a bound tree view refreshes. A subclass passes its parent and a lazy flag to
 * the protected constructor; a lazy node starts with the single static placeholder child. The
 * IsExpanded setter swaps that placeholder for real children by calling the overridable
 * LoadChildren, and it walks up through Parent so that every ancestor of an expanded node is also
 * expanded.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TalbeRa
{
    /// <summary>
    /// Base of every tree node view model (here and in Window_Main_Control). A lazy node holds one
    /// placeholder child until it is first expanded; then LoadChildren fills it.
    /// </summary>
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance marks every unloaded lazy node; IsExpanded tests for it by
        /// reference, so it must never be added as a real child.
        /// </summary>
        static readonly TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();

        readonly ObservableCollection<TreeViewItemViewModel> _children = new ObservableCollection<TreeViewItemViewModel>();
        readonly TreeViewItemViewModel _parent;

        bool _isExpanded;
        bool _isSelected;

        protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            _parent = parent;

            if (lazyLoadChildren)
            {
                // The placeholder gives the tree an expander arrow before any real child exists.
                _children.Add(DummyChild);
            }
        }

        private TreeViewItemViewModel()
        {
        }

        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return _children; }
        }

        public TreeViewItemViewModel Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Expanding a node expands its parents too, and loads a lazy node's children once.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // This runs even when the value did not change, so setting true again walks the
                // ancestors again; the walk stops at the root, whose parent is null.
                if (_isExpanded && _parent != null)
                {
                    _parent.IsExpanded = true;
                }

                // This is checked on every assignment, including false, so the first assignment of
                // either value triggers the load; the placeholder is removed first, so
                // LoadChildren starts from an empty collection and runs at most once.
                if (_children.Count == 1 && _children[0] == DummyChild)
                {
                    _children.Remove(DummyChild);
                    LoadChildren();
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Adds nothing by default; lazy subclasses override it to fill Children.
        /// </summary>
        protected virtual void LoadChildren()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
