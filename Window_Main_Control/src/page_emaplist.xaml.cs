/*
 * Hosts a map tree control in the page's grid, creating it with the page and exposing both the
 * tree and the grid to callers.
 */
namespace Window_Main_Control
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using MapCtl;

    public partial class page_emaplist : Page
    {
        private bool m_PageLoaded = false;
        private CMapTree m_MapTree = new CMapTree();

        public CMapTree MapTree
        {
            get
            {
                return this.m_MapTree;
            }
        }

        public Grid MapTreeGrid
        {
            get
            {
                return this.grid_main;
            }
        }

        public page_emaplist()
        {
            this.InitializeComponent();
            Console.WriteLine("page_emaplist page_emaplist");
        }

        private void Page_EmapList_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_emaplist Page_EmapList_Loaded");
            if (this.m_PageLoaded == false)
            {
                // Runs only once: the tree is sized to the grid's actual size truncated to int, so
                // 320.6 becomes 320, and later Loaded events neither resize nor re-add it.
                this.m_MapTree.SetSize((int)this.grid_main.ActualWidth, (int)this.grid_main.ActualHeight);
                this.grid_main.Children.Add(this.m_MapTree);
                this.m_PageLoaded = true;
            }
        }
    }
}
