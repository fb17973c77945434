/*
 * A dialog for adding, renaming and removing groups, with a grouping on/off checkbox. On load it
 * clones the data source's groups into a working list, shown through a filtered view that hides
 * the overview group and groups flagged as removed. Add, remove and rename act only on that
 * working list: new groups are flagged IsNew, existing ones are flagged IsRemoved, and renames go
 * through IEditableCollectionView edits. OK closes the dialog and UpdateGroups carries the flagged
 * changes into the shared data source, matching groups by Id. Cancel only closes the dialog, so
 * the working list is dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JSD60Lib.Model;
using System.Windows.Data;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using JSD60.Properties;

namespace JSD60.DefaultSkin.Views
{
    public partial class DlgManageGroups : UserControl
    {
        /// <summary>
        /// Working list taken from data.Groups.Clone(). UpdateGroups later writes its changes back
        /// by matching Ids.
        /// </summary>
        GroupCollection _groups;
        ListCollectionView _view;

        public DlgManageGroups()
        {
            InitializeComponent();

        }

        void DMG_Loaded(object sender, RoutedEventArgs e)
        {
            JSDDataSource data = JSDDataSource.Instance;

            _groups = data.Groups.Clone() as GroupCollection;

            _view = CollectionViewSource.GetDefaultView(_groups) as ListCollectionView;
            // The view is what the list shows; FilterGroups decides which groups appear in it.
            _view.Filter += FilterGroups;

            groupList.ItemsSource = _view;
        }

        bool FilterGroups(object de)
        {
            Group g = de as Group;

            // Each item is cast to Group and used without a null check, so the list is expected to
            // hold only Group objects.
            return (g.Id != Group.OverviewGroupId) && !g.IsRemoved;
        }

        private void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            Group newGroup = new Group(Properties.Resources.NewGroup);

            // IsNew tells RemoveGroup_Click to drop the group outright and tells UpdateGroups to
            // add it to data.Groups.
            newGroup.IsNew = true;
            _groups.Add(newGroup);

            // Selecting the new group first lets EditGroupItem open it for editing straight away.
            groupList.SelectedItem = newGroup;
            EditGroupItem();
        }

        private void RemoveGroup_Click(object sender, RoutedEventArgs e)
        {
            if (groupList.SelectedItem != null)
            {
                Group group = groupList.SelectedItem as Group;

                string message = String.Format(Properties.Resources.PromptDeleteGroup, group.Name);
                MessageBoxResult res =  MessageBox.Show(message, Properties.Resources.PromptDeleteGroupCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (res == MessageBoxResult.Yes)
                {
                    // An existing group is only flagged, so UpdateGroups can still find its
                    // counterpart by Id and remove it. Refresh re-runs the filter to hide it. A
                    // new group has no counterpart, so it is simply removed from the list.
                    if (!group.IsNew)
                    {
                        group.IsRemoved = true;
                        _view.Refresh();
                    }
                    else
                    {
                        _groups.Remove(group);
                    }
                }
            }
        }

        private void GroupItem_DoubleClick(object sender, RoutedEventArgs e)
        {
            EditGroupItem();
        }

        private void editGroupName_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void EditGroupItem()
        {
            if (groupList.SelectedItem == null)
                return;

            IEditableCollectionView editableView = groupList.Items as IEditableCollectionView;

            Group selectedGroup = groupList.SelectedItem as Group;

            // The focus move is queued at Loaded priority so that it runs after the item's
            // container has been regenerated for editing. Until then, ContainerFromItem may return
            // null, in which case the move is skipped.
            editableView.EditItem(selectedGroup);

            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
                {

                    UIElement element = groupList.ItemContainerGenerator.ContainerFromItem(selectedGroup) as UIElement;

                    if (element != null)
                    {
                        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }));
        }

        private void CancelChange(object sender, ExecutedRoutedEventArgs e)
        {
            IEditableCollectionView editableView = groupList.Items as IEditableCollectionView;

            Group group = groupList.SelectedItem as Group;
            if (group == null)
                return;

            // Acts only when the selected group is the one being edited. MoveCurrentTo then keeps
            // it as the current item after the edit ends.
            if (editableView.IsEditingItem && editableView.CurrentEditItem == group)
            {
                editableView.CancelEdit();
                groupList.Items.MoveCurrentTo(group);
            }
        }

        private void CommitChange(object sender, ExecutedRoutedEventArgs e)
        {
            IEditableCollectionView editableView = groupList.Items as IEditableCollectionView;

            Group group = groupList.SelectedItem as Group;
            if (group == null)
                return;
            if (editableView.IsEditingItem && editableView.CurrentEditItem == group)
            {
                editableView.CommitEdit();
                groupList.Items.MoveCurrentTo(group);
            }
        }

        private void CommitChangeOnLostFocus(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue false means focus has just been lost. CommitChange never reads its
            // arguments, so nulls are passed.
            if (!(bool)e.NewValue)
                CommitChange(null, null);
        }

        private void UpdateGroups()
        {
            JSDDataSource data = JSDDataSource.Instance;

            // IsModified is set on each committed rename (Group.EndEdit).
            IEnumerable<Group> grpList = from g in _groups where g.IsRemoved || g.IsNew || g.IsModified select g;

            foreach (Group grp in grpList)
            {
                if (grp.IsNew)
                {
                    data.Groups.Add(grp);
                }
                else
                {
                    // Single throws unless exactly one shared group has this Id, so every non-new
                    // group must have one counterpart.
                    Group entry = data.Groups.Where<Group>(group => group.Id == grp.Id).Single<Group>();
                    if (grp.IsRemoved)
                    {
                        // Auditoriums of a removed group are left without a group.
                        data.UnassignGroup(entry);
                        data.Groups.Remove(entry);
                    }
                    else
                    {
                        // Only the name is copied across; the shared entry object itself is kept.
                        entry.Name = grp.Name;
                    }
                }
            }
            // The checkbox binding uses UpdateSourceTrigger=Explicit, so EnableGrouping changes
            // only here, on OK.
            var binding = enableGrouping.GetBindingExpression(ToggleButton.IsCheckedProperty);
            binding.UpdateSource();

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            ((ICommand)Commands.CloseDialog).Execute(null);
            Cursor oldCur = System.Windows.Application.Current.MainWindow.Cursor;
            System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;
            UpdateGroups();
            System.Windows.Application.Current.MainWindow.Cursor = oldCur;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ((ICommand)Commands.CloseDialog).Execute(null);
        }
    }
}
