/*
 * Edits one lattice frame: a type combo box, a stack panel whose first child is a header followed
 * by surface rows, and a cell combo box listing General.Cells. Setting Cell fills the expression
 * text, description, surface rows and material from a cell, and the Surfaces and Frame getters
 * read the active rows back. Picking an entry in the cell combo box calls the Cell setter, so that
 * setter detaches the selection handler while it writes the combo text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Params;
using System.Linq;
using Frame = Params.Frame;

namespace MCTRAN.Pages
{
    public partial class UC_LatticeFrame : UserControl
    {
        public UC_LatticeFrame()
        {
            InitializeComponent();
        }

        #region for member

        private FrameTypes frameType = FrameTypes.Rectangular;

        public FrameTypes FrameType 
        {
            get 
            {
                // Combo index 0 maps to enum value 1, so the enum is offset by one from the list
                // position.
                return (FrameTypes)(cmbLatticeType.SelectedIndex + 1);
            }
            set 
            {
                cmbLatticeType.SelectedIndex = (int)value - 1;
            }
        }

        public List<Surface> Surfaces 
        { 
            get 
            {
                List<Surface> srfs = new List<Surface>();

                // Surfaces not yet in General.Surfaces get consecutive indices starting here. If
                // NewIndex returns 12, two new active rows become "12" and "13", while known
                // surfaces keep their index.
                int index = Surface.NewIndex();
                // Starts at 1 because child 0 is the header, not a surface row.
                for (int i = 1; i < stkSurface.Children.Count; i++)
                {
                    if (((UC_LatticeFrameSurf)stkSurface.Children[i]).IsActive)
                    {
                        Surface surf = ((UC_LatticeFrameSurf)stkSurface.Children[i]).Surface;
                        
                        if(General.Surfaces.IndexOf(surf) == -1)
                        {
                            surf.Index = index + "";
                            index++;
                        }

                        srfs.Add(surf);
                    }
                }

                return srfs; 
            }
        }

        public Frame Frame 
        {
            get
            {
                Frame frame = new Frame();
                
                frame.Type = (FrameTypes)(cmbLatticeType.SelectedIndex + 1);
                frame.Surfaces = new List<Surface>();

                foreach (Surface surf in Surfaces)
                {
                    // The frame stores each surface's TS rather than the row's surface itself, and
                    // a new Frame is built on every get.
                    frame.Surfaces.Add((surf as SRF_P).TS as Surface);
                }
                return frame; 
            }
            
        }

        #endregion

        #region for cell

        public List<Cell> Source
        {
            set
            {
                CompositeCollection ccolSource = cmbCellFrame.ItemsSource as CompositeCollection;
                // Empties the shared CompositeCollection in place so the combo box keeps the same
                // ItemsSource object.
                while (ccolSource.Count > 0)
                {
                    ccolSource.RemoveAt(0);
                }

                foreach (Cell m in value.ToList())
                {
                    // Content holds the bare cell index, which cmbCellFrame_SelectionChanged_1
                    // parses back to find the cell.
                    ccolSource.Add(new ListBoxItem() { Content = m.Index });
                }
            }
        }

        public void Clear()
        {
            txtLogicExpr.Text = "";

            for (int i = 1; i < stkSurface.Children.Count; i++)
            {
                (stkSurface.Children[i] as UC_LatticeFrameSurf).UpdateSurface();
                (stkSurface.Children[i] as UC_LatticeFrameSurf).Surface = null;
            }

            cmbCellFrame.SelectionChanged -= cmbCellFrame_SelectionChanged_1;
            // Removing before adding leaves exactly one subscription, since removing an absent
            // handler does nothing.
            cmbCellFrame.SelectionChanged += cmbCellFrame_SelectionChanged_1;

            cmbCellMaterial.ItemsSource = null;
            // Setting null first forces the combo box to rebind to the material list.
            cmbCellMaterial.ItemsSource = General.Materials;
            cmbCellMaterial.SelectedItem = Material.Vaccum;
        }

        public Cell Cell
        {
            get
            {
                try
                {
                    // Any non-numeric text throws and is caught below, so both bad text and an
                    // unknown index yield null.
                    int index = int.Parse(cmbCellFrame.Text);

                    return (from m in General.Cells where m.Index == index select m).FirstOrDefault<Cell>();
                }
                catch
                {
                    return null;
                }
            }

            set
            {

                // Resets every surface row currently present after the header.
                for (int i = 1; i < stkSurface.Children.Count; i++)
                {
                    (stkSurface.Children[i] as UC_LatticeFrameSurf).Surface = null;
                    (stkSurface.Children[i] as UC_LatticeFrameSurf).IsActive = false;
                }

                if (value == null)
                {
                    // A null cell leaves every row cleared and inactive, with the text fields
                    // unchanged.
                    return;
                }
                // Builds one card line. Index 3, material 1, density 2.5 and expression "-1 2"
                // give "CELL 3 1 2.5 -1 2".
                txtLogicExpr.Text = "CELL " + value.Index + " " + value.Material.Index + " " + value.Density + " "
                    + value.LogicExpr;
                txtDes.Text = value.Description;

                List<CellSurface> lssrfCell = value.GetSurfaces();
                // Needs at least one row per cell surface after the header, since rows are
                // addressed by i + 1.
                for (int i = 0; i < lssrfCell.Count; i++)
                {
                    (stkSurface.Children[i + 1] as UC_LatticeFrameSurf).IsActive = true;

                    (stkSurface.Children[i + 1] as UC_LatticeFrameSurf).Surface =
                        (lssrfCell.ElementAt(i).Surface as SRF_P).TS;
                }

                cmbCellFrame.SelectionChanged -= cmbCellFrame_SelectionChanged_1;
                // Writing the text with the handler detached keeps it from calling this setter
                // again.
                cmbCellFrame.Text = value.Index + "";
                cmbCellFrame.SelectionChanged += cmbCellFrame_SelectionChanged_1;

                cmbCellMaterial.ItemsSource = null;
                cmbCellMaterial.ItemsSource = General.Materials;
                cmbCellMaterial.SelectedItem = value.Material;
            }
        }

        #endregion

        private void cmbCellFrame_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection the cast or parse throws and the empty catch leaves the form
                // unchanged.
                int index = int.Parse(((ListBoxItem)cmbCellFrame.SelectedValue).Content + "");
                this.Cell = (from m in General.Cells where m.Index == index select m).FirstOrDefault<Cell>();
            }
            catch { }
        }

        private void srfS1_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnAddSurf_Click_1(object sender, RoutedEventArgs e)
        {
            //작성된 cell 콤보박스가 선택되어있지 않을 경우 리턴
            if (cmbCellFrame.SelectedIndex != 0)
                return;

            // Type index 0 caps the panel at 7 children (header plus six rows) and type index 1 at
            // 9 (header plus eight). Other types have no cap.
            if ( (cmbLatticeType.SelectedIndex == 0 && stkSurface.Children.Count == 7 )
                || ( cmbLatticeType.SelectedIndex == 1 && stkSurface.Children.Count == 9 ))
                return;


            UC_LatticeFrameSurf child = new UC_LatticeFrameSurf()
            {
                Header = "S" + (stkSurface.Children.Count) ,
                Surface = null
            };

            stkSurface.Children.Add(child);
        }

        private void btnDelSurf_Click_1(object sender, RoutedEventArgs e)
        {
            //작성된 cell 콤보박스가 선택되어있지 않을 경우 리턴
            if (cmbCellFrame.SelectedIndex != 0)
                return;

            // Never removes child 0, so the header always stays.
            if (stkSurface.Children.Count > 1)
            {
                stkSurface.Children.RemoveAt(stkSurface.Children.Count - 1);
            }
        }

        internal void SaveCellInfo()
        {

        }

        public string ErrorCode { get; set; }

        private void btnTV_Click_1(object sender, RoutedEventArgs e)
        {
            // Passes the cell named in the combo text, which is null when none matches.
            General.Window.OpenCellV3(this.Cell);
        }

    }
}
