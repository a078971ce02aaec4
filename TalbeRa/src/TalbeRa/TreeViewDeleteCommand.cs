/*
 * A command that deletes a tree node by removing its view model from the matching collection on
 * its parent. Execute branches on the runtime type of the parameter. Server nodes leave the main
 * view model's Servers. Camera and map nodes leave the Cameras or Maps of a parent server or map.
 * CanExecute returns true in every case and CanExecuteChanged is never raised, so the command
 * stays enabled. A null parameter is only logged.
 */
using System;
using System.Windows.Input;

namespace TalbeRa
{
    public class TreeViewDeleteCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;


        public void Execute(object parameter)
        {
            if (parameter != null)
            {
                Console.WriteLine("TreeViewDeleteCommand {0}", parameter);
                if (parameter is TreeViewServerViewModel)
                {
                    TreeViewServerViewModel _item = parameter as TreeViewServerViewModel;
                    // A server node's parent is cast to TreeViewMainViewModel, so servers are
                    // expected to sit directly under the main view model.
                    TreeViewItemViewModel _parent = _item.Parent;
                    (_parent as TreeViewMainViewModel).Servers.Remove(_item);
                }
                else if (parameter is TreeViewCameraViewModel)
                {
                    TreeViewCameraViewModel _item = parameter as TreeViewCameraViewModel;
                    TreeViewItemViewModel _parent = _item.Parent;
                    // A camera whose parent is neither a server nor a map is left in place without
                    // any message.
                    if (_parent is TreeViewServerViewModel)
                    {
                        (_parent as TreeViewServerViewModel).Cameras.Remove(_item);
                    }
                    else if (_parent is TreeViewMapViewModel)
                    {
                        (_parent as TreeViewMapViewModel).Cameras.Remove(_item);
                    }
                }
                else if (parameter is TreeViewMapViewModel)
                {
                    TreeViewMapViewModel _item = parameter as TreeViewMapViewModel;
                    TreeViewItemViewModel _parent = _item.Parent;
                    // Maps can hang under a server or under another map, so nested maps are
                    // removed from their enclosing map's Maps.
                    if (_parent is TreeViewServerViewModel)
                    {
                        (_parent as TreeViewServerViewModel).Maps.Remove(_item);
                    }
                    else if (_parent is TreeViewMapViewModel)
                    {
                        (_parent as TreeViewMapViewModel).Maps.Remove(_item);
                    }
                }
            }
            else
            {
                Console.WriteLine("TreeViewDeleteCommand parameter is null");
            }
        }

    }
}
