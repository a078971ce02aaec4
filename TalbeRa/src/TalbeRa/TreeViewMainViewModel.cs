/*
 * Root view model of the tree: it wraps each TreeViewServer in a TreeViewServerViewModel that
 * points back to this root, exposes them as Servers and carries a delete command.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace TalbeRa
{
    public class TreeViewMainViewModel : TreeViewItemViewModel
    {
        public ICommand TreeViewDeleteCommand { get; set; }
        ObservableCollection<TreeViewServerViewModel> _servers=new ObservableCollection<TreeViewServerViewModel>();

        public TreeViewMainViewModel(TreeViewServer[] servers)
            : base(null, false)
        {
            // The array and list constructors build the same result; the collection from the field
            // initializer is replaced here.
            this._servers = new ObservableCollection<TreeViewServerViewModel>(from server in servers select new TreeViewServerViewModel(server, this));
            this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        public TreeViewMainViewModel(List<TreeViewServer> servers)
            : base(null, false)
        {
            this._servers = new ObservableCollection<TreeViewServerViewModel>(from server in servers select new TreeViewServerViewModel(server, this));
            this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        /// <summary>
        /// Getter only, so the collection instance is fixed after construction, though its items
        /// can still be added or removed.
        /// </summary>
        public ObservableCollection<TreeViewServerViewModel> Servers
        {
            get { return this._servers; }
        }
    }
}
