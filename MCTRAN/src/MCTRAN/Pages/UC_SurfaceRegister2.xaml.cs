/*
 * Lets the user enter the parameters of one surface kind at a time, and converts between those
 * entries and Params.Surface objects. Setting Type hides every StackPanel in grdMain except the
 * one tagged with that name, then focuses that panel's first box. The Surface getter reads that
 * panel's boxes into the matching SRF_ object, and the Surface setter copies an existing object's
 * fields back into the boxes. Type is the shared state that picks the branch in both the getter
 * and FocusFirst, while the setter branches on the object's own Type instead. For HEX, the getter
 * derives two more vectors by rotating R about H, and the two direction radio buttons raise
 * OnHEXChangeed.
 */
using System;
using System.Windows;
using MCTRAN.Controls;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_SurfaceRegister2.xaml
    /// </summary>
    public partial class UC_SurfaceRegister2 : UserControl
    {
        public UC_SurfaceRegister2()
        {
            // InitializeComponent must run before Type or Surface are used, because every method
            // here reaches the named controls it creates.
            this.InitializeComponent();
        }

        /// <summary>
        /// Parameterless callback type for OnHEXChangeed. Subscribers get no arguments and must
        /// read the radio state or Surface themselves.
        /// </summary>
        public delegate void HEXChange();
        /// <summary>
        /// Raised by the HEX direction radio handlers. This includes the moment LoadSurface sets
        /// the buttons, so handlers may run while a surface is still being loaded.
        /// </summary>
        public event HEXChange OnHEXChangeed;

        /// <summary>
        /// Backing field for Type. While it is null or names no known kind, Surface returns null
        /// and FocusFirst does nothing.
        /// </summary>
        string type;
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                // The field is stored before SelectSurface runs because FocusFirst, called at its
                // end, switches on the property rather than on the argument. Changing Type does
                // not clear or reload any box values.
                type = value;
                SelectSurface(value);
            }
        }

        /// <summary>
        /// Shows the panel for Name. Every child of grdMain is hidden first, then the last child
        /// whose Tag text equals Name is made visible; a name that matches nothing leaves all
        /// panels hidden.
        /// </summary>
        private void SelectSurface(string Name)
        {
            StackPanel sp = null;
            // The foreach casts each child to StackPanel, so any other kind of child placed in
            // grdMain throws InvalidCastException here.
            foreach (StackPanel item in grdMain.Children)
            {
                // Hidden, unlike Collapsed, keeps each panel's layout space reserved while it is
                // not shown.
                item.Visibility = Visibility.Hidden;

                // Appending a string converts the Tag to its text, so a tag set as a string in
                // XAML compares by value. Later matches overwrite sp, so with duplicate tags the
                // last one wins.
                if (item.Tag + "" == Name)
                {
                    sp = item;
                }
            }

            // With no match, sp stays null and nothing is shown.
            if (sp != null)
            {
                sp.Visibility = Visibility.Visible;
            }

            // Focus moves only after the visibility change, so the chosen box is on the visible
            // panel.
            FocusFirst();
        }

        /// <summary>
        /// Focuses the box that starts each kind's Tab loop, for example txtS_X for S rather than
        /// txtS_R, which is where txtS_KeyDown_1 wraps back to. CPX starts on txtCPX_Y for the same
        /// reason.
        /// </summary>
        private void FocusFirst()
        {
            switch (Type)
            {
                case "P":
                    txtP_A.Focus();
                    break;
                case "PX":
                    txtPX_D.Focus();
                    break;
                case "PY":
                    txtPY_D.Focus();
                    break;
                case "PZ":
                    txtPZ_D.Focus();
                    break;
                case "S":
                    txtS_X.Focus();
                    break;
                case "SO":
                    txtSO_R.Focus();
                    break;
                case "SX":
                    txtSX_X.Focus();
                    break;
                case "SY":
                    txtSY_Y.Focus();
                    break;
                case "SZ":
                    txtSZ_Z.Focus();
                    break;
                case "CPX":
                    txtCPX_Y.Focus();
                    break;
                case "CPY":
                    txtCPY_X.Focus();
                    break;
                case "CPZ":
                    txtCPZ_X.Focus();
                    break;
                case "CX":
                    txtCX_R.Focus();
                    break;
                case "CY":
                    txtCY_R.Focus();
                    break;
                case "CZ":
                    txtCZ_R.Focus();
                    break;
                case "AOP":
                    txtAOP_Vx.Focus();
                    break;
                case "CYL":
                    txtCYL_Vx.Focus();
                    break;
                case "RPP":
                    txtRPP_Xmin.Focus();
                    break;
                case "HEX":
                    txtHEX_Vx.Focus();
                    break;
                case "GQ":
                    txtGQ_A.Focus();
                    break;
                // Kinds with no case, and a null Type, leave focus where it is.
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the visible panel's boxes into a new surface object of the class chosen by Type.
        /// Nothing is cached, so each get builds a fresh object from the current box values.
        /// Setting it copies a surface's fields into the boxes through LoadSurface.
        /// </summary>
        public Params.Surface Surface
        {
            get
            {
                // Branches on the stored Type, not on which panel is visible, so the two agree
                // only while Type was set through the property.
                switch (Type)
                {
                    case "P":
                        // Each constructor takes its own argument order, which is not always the
                        // on-screen order. For S, the radius goes first although txtS_X is focused
                        // first.
                        return new Params.SRF_P(txtP_A.Value, txtP_B.Value, txtP_C.Value, txtP_D.Value);
                    case "PX":
                        return new Params.SRF_PX(txtPX_D.Value);
                    case "PY":
                        return new Params.SRF_PY(txtPY_D.Value);
                    case "PZ":
                        return new Params.SRF_PZ(txtPZ_D.Value);
                    case "S":
                        return new Params.SRF_S(txtS_R.Value, txtS_X.Value, txtS_Y.Value, txtS_Z.Value);
                    case "SO":
                        return new Params.SRF_SO(txtSO_R.Value);
                    case "SX":
                        return new Params.SRF_SX(txtSX_R.Value, txtSX_X.Value);
                    case "SY":
                        return new Params.SRF_SY(txtSY_R.Value, txtSY_Y.Value);
                    case "SZ":
                        return new Params.SRF_SZ(txtSZ_R.Value, txtSZ_Z.Value);
                    case "CPX":
                        return new Params.SRF_CPX(txtCPX_Y.Value, txtCPX_Z.Value, txtCPX_R.Value);
                    case "CPY":
                        return new Params.SRF_CPY(txtCPY_X.Value, txtCPY_Z.Value, txtCPY_R.Value);
                    case "CPZ":
                        return new Params.SRF_CPZ(txtCPZ_X.Value, txtCPZ_Y.Value, txtCPZ_R.Value);
                    case "CX":
                        return new Params.SRF_CX(txtCX_R.Value);
                    case "CY":
                        return new Params.SRF_CY(txtCY_R.Value);
                    case "CZ":
                        return new Params.SRF_CZ(txtCZ_R.Value);
                    case "AOP":
                        return new Params.SRF_AOP(
                            txtAOP_Vx.Value, txtAOP_Vy.Value, txtAOP_Vz.Value,
                            txtAOP_A1x.Value, txtAOP_A1y.Value, txtAOP_A1z.Value,
                            txtAOP_A2x.Value, txtAOP_A2y.Value, txtAOP_A2z.Value,
                            txtAOP_A3x.Value, txtAOP_A3y.Value, txtAOP_A3z.Value);
                    case "CYL":
                        return new Params.SRF_CYL(txtCYL_Vx.Value, txtCYL_Vy.Value, txtCYL_Vz.Value, txtCYL_Hx.Value, txtCYL_Hy.Value, txtCYL_Hz.Value, txtCYL_R.Value);
                    case "RPP":
                        return new Params.SRF_RPP(txtRPP_Xmin.Value, txtRPP_Xmax.Value, txtRPP_Ymin.Value, txtRPP_Ymax.Value, txtRPP_Zmin.Value, txtRPP_Zmax.Value);
                    case "HEX":

                         #region 计算变换矩阵

            // HEX needs two extra vectors, built below by rotating R about the unit axis along H.
            // Left picks the rotation sense. IsChecked is a nullable bool, so .Value throws
            // InvalidOperationException if rdbHexLeft is indeterminate.
            bool Left = rdbHexLeft.IsChecked.Value;
            // R's components are divided by l, which is 1, so m1 holds R unchanged as a 3x1
            // column.
            double l = 1;

            // LL is the length of H, used to normalise it. If all three H boxes are 0, LL is 0,
            // and ux, uy and uz below become NaN (0/0), which makes both derived vectors NaN.
            double LL = Math.Sqrt(Math.Pow(txtHEX_Hx.Value, 2) + Math.Pow(txtHEX_Hy.Value, 2) + Math.Pow(txtHEX_Hz.Value, 2));
            ILNumerics.Drawing.Vector3 u = new ILNumerics.Drawing.Vector3(txtHEX_Hx.Value / LL, txtHEX_Hy.Value / LL, txtHEX_Hz.Value / LL);
            Params.Matrix m1 = new Params.Matrix(new double[,] { { txtHEX_Rx.Value / l },
            { txtHEX_Ry.Value / l },
            { txtHEX_Rz.Value / l } });
            // Angles of 60 and 120 degrees in radians. They are kept as float and widened back to
            // double when passed to Math.Cos and Math.Sin.
            float a3 = (float)(Math.PI / 3);
            float a4 = (float)(Math.PI * 2 / 3);
            double ux = txtHEX_Hx.Value / LL;
            double uy = txtHEX_Hy.Value / LL;
            double uz = txtHEX_Hz.Value / LL;
            // Choosing Right negates both angles, reversing the sense of both rotations about H.
            if (!Left)
            {
                a3 = -a3;
                a4 = -a4;
            }

            // Rodrigues rotation matrix for angle a3 about the unit axis (ux, uy, uz). For H =
            // (0,0,1) it reduces to rows (cos a3, -sin a3, 0), (sin a3, cos a3, 0), (0, 0, 1).
            Params.Matrix m = new Params.Matrix(
                    new double[,] {   
                { Math.Cos(a3) + ux * ux * (1 - Math.Cos(a3)),ux * uy * (1 - Math.Cos(a3)) - uz * Math.Sin(a3),ux * uz * (1 - Math.Cos(a3)) + uy * Math.Sin(a3)},
                { ux * uy * (1 - Math.Cos(a3)) + uz * Math.Sin(a3),Math.Cos(a3) + uy * uy * (1 - Math.Cos(a3)),uz * uy * (1 - Math.Cos(a3)) - ux * Math.Sin(a3)},
                { ux * uz * (1 - Math.Cos(a3)) - uy * Math.Sin(a3),uz * uy * (1 - Math.Cos(a3)) + ux * Math.Sin(a3),Math.Cos(a3) + uz * uz * (1 - Math.Cos(a3))}
            });

            // Same construction with angle a4, giving the 120-degree rotation.
            Params.Matrix m2 = new Params.Matrix(
                   new double[,] 
                   {
                { Math.Cos(a4) + ux * ux * (1 - Math.Cos(a4)),ux * uy * (1 - Math.Cos(a4)) - uz * Math.Sin(a4),ux * uz * (1 - Math.Cos(a4)) + uy * Math.Sin(a4)},
                { ux * uy * (1 - Math.Cos(a4)) + uz * Math.Sin(a4),Math.Cos(a4) + uy * uy * (1 - Math.Cos(a4)),uz * uy * (1 - Math.Cos(a4)) - ux * Math.Sin(a4)},
                { ux * uz * (1 - Math.Cos(a4)) - uy * Math.Sin(a4),uz * uy * (1 - Math.Cos(a4)) + ux * Math.Sin(a4),Math.Cos(a4) + uz * uz * (1 - Math.Cos(a4))}
            });

            // Inverting a rotation turns by the opposite angle, so p is R turned by minus a3 about
            // H, and m3 is R turned by minus a4. Example: H = (0,0,1), R = (1,0,0) and Left give p
            // = (0.5, -0.866, 0) and m3 = (-0.5, -0.866, 0). With Right, both y components become
            // +0.866.
            m = m.Inverse();
            Params.Matrix p = m * m1;
            m2 = m2.Inverse();
            Params.Matrix m3 = m2 * m1;

            #endregion

            // The Matrix type is indexed from 1 here, and its entries expose a real part through
            // Re. Rows 1 to 3 of p and then m3 are passed as the last six arguments. The txtHEX_S
            // and txtHEX_T boxes that LoadSurface fills are not read here, so edits there never
            // reach the returned object.
            return new Params.SRF_HEX(txtHEX_Vx.Value, txtHEX_Vy.Value, txtHEX_Vz.Value, txtHEX_Hx.Value, txtHEX_Hy.Value, txtHEX_Hz.Value, txtHEX_Rx.Value, txtHEX_Ry.Value, txtHEX_Rz.Value, p[1, 1].Re, p[2, 1].Re, p[3, 1].Re, m3[1, 1].Re, m3[2, 1].Re, m3[3, 1].Re);
                    case "GQ":
                        return new Params.SRF_GQ(txtGQ_A.Value, txtGQ_B.Value, txtGQ_C.Value, txtGQ_D.Value, txtGQ_E.Value, txtGQ_F.Value, txtGQ_G.Value, txtGQ_H.Value, txtGQ_J.Value, txtGQ_K.Value);
                    // Unknown kinds and a null Type give null, so callers must check the result
                    // before using it.
                    default:
                        return null;
                }
            }
            set
            {
                // Assignment only fills boxes; it does not change Type or the visible panel.
                LoadSurface(value);
            }
        }

        /// <summary>
        /// Copies a surface's fields into the boxes of the panel matching value.Type, leaving boxes
        /// of other kinds as they were. It does not set Type, so callers show the right panel by
        /// setting Type themselves. Either order works, since SelectSurface never touches box
        /// values. A null value throws at value.Type. A value whose Type string does not match its
        /// class makes the as cast null, which throws at the first field read.
        /// </summary>
        private void LoadSurface(Params.Surface value)
        {
            // Branches on the object's Type, not on this control's Type, so a surface of another
            // kind can be loaded into hidden boxes.
            switch (value.Type)
            {
                case "P":
                    // The cast is repeated for each field; each case reads only the fields its own
                    // class defines.
                    txtP_A.Value = (value as Params.SRF_P).a;
                    txtP_B.Value = (value as Params.SRF_P).b;
                    txtP_C.Value = (value as Params.SRF_P).c;
                    txtP_D.Value = (value as Params.SRF_P).d;
                    break;
                case "PX":
                    txtPX_D.Value = (value as Params.SRF_PX).d;
                    break;
                case "PY":
                    txtPY_D.Value = (value as Params.SRF_PY).d;
                    break;
                case "PZ":
                    txtPZ_D.Value = (value as Params.SRF_PZ).d;
                    break;
                case "S":
                    txtS_R.Value = (value as Params.SRF_S).R;
                    txtS_X.Value = (value as Params.SRF_S).x;
                    txtS_Y.Value = (value as Params.SRF_S).y;
                    txtS_Z.Value = (value as Params.SRF_S).z;
                    break;
                case "SO":
                    txtSO_R.Value = (value as Params.SRF_SO).R;
                    break;
                case "SX":
                    txtSX_R.Value = (value as Params.SRF_SX).R;
                    txtSX_X.Value = (value as Params.SRF_SX).x;
                    break;
                case "SY":
                    txtSY_R.Value = (value as Params.SRF_SY).R;
                    txtSY_Y.Value = (value as Params.SRF_SY).y;
                    break;
                case "SZ":
                    txtSZ_R.Value = (value as Params.SRF_SZ).R;
                    txtSZ_Z.Value = (value as Params.SRF_SZ).z;
                    break;
                case "CPX":
                    txtCPX_R.Value = (value as Params.SRF_CPX).R;
                    txtCPX_Y.Value = (value as Params.SRF_CPX).y;
                    txtCPX_Z.Value = (value as Params.SRF_CPX).z;
                    break;
                case "CPY":
                    txtCPY_R.Value = (value as Params.SRF_CPY).R;
                    txtCPY_X.Value = (value as Params.SRF_CPY).x;
                    txtCPY_Z.Value = (value as Params.SRF_CPY).z;
                    break;
                case "CPZ":
                    txtCPZ_R.Value = (value as Params.SRF_CPZ).R;
                    txtCPZ_X.Value = (value as Params.SRF_CPZ).x;
                    txtCPZ_Y.Value = (value as Params.SRF_CPZ).y;
                    break;
                case "CX":
                    txtCX_R.Value = (value as Params.SRF_CX).R;
                    break;
                case "CY":
                    txtCY_R.Value = (value as Params.SRF_CY).R;
                    break;
                case "CZ":
                    txtCZ_R.Value = (value as Params.SRF_CZ).R;
                    break;
                case "AOP":
                    txtAOP_Vx.Value = (value as Params.SRF_AOP).Vx;
                    txtAOP_Vy.Value = (value as Params.SRF_AOP).Vy;
                    txtAOP_Vz.Value = (value as Params.SRF_AOP).Vz;
                    txtAOP_A1x.Value = (value as Params.SRF_AOP).A1x;
                    txtAOP_A1y.Value = (value as Params.SRF_AOP).A1y;
                    txtAOP_A1z.Value = (value as Params.SRF_AOP).A1z;
                    txtAOP_A2x.Value = (value as Params.SRF_AOP).A2x;
                    txtAOP_A2y.Value = (value as Params.SRF_AOP).A2y;
                    txtAOP_A2z.Value = (value as Params.SRF_AOP).A2z;
                    txtAOP_A3x.Value = (value as Params.SRF_AOP).A3x;
                    txtAOP_A3y.Value = (value as Params.SRF_AOP).A3y;
                    txtAOP_A3z.Value = (value as Params.SRF_AOP).A3z;
                    break;
                case "CYL":
                    txtCYL_Vx.Value = (value as Params.SRF_CYL).Vx;
                    txtCYL_Vy.Value = (value as Params.SRF_CYL).Vy;
                    txtCYL_Vz.Value = (value as Params.SRF_CYL).Vz;
                    txtCYL_Hx.Value = (value as Params.SRF_CYL).Hx;
                    txtCYL_Hy.Value = (value as Params.SRF_CYL).Hy;
                    txtCYL_Hz.Value = (value as Params.SRF_CYL).Hz;
                    txtCYL_R.Value = (value as Params.SRF_CYL).R;
                    break;
                case "RPP":
                    txtRPP_Xmin.Value = (value as Params.SRF_RPP).Xmin;
                    txtRPP_Xmax.Value = (value as Params.SRF_RPP).Xmax;
                    txtRPP_Ymin.Value = (value as Params.SRF_RPP).Ymin;
                    txtRPP_Ymax.Value = (value as Params.SRF_RPP).Ymax;
                    txtRPP_Zmin.Value = (value as Params.SRF_RPP).Zmin;
                    txtRPP_Zmax.Value = (value as Params.SRF_RPP).Zmax;
                    break;
                case "HEX":
                    txtHEX_Vx.Value = (value as Params.SRF_HEX).Vx;
                    txtHEX_Vy.Value = (value as Params.SRF_HEX).Vy;
                    txtHEX_Vz.Value = (value as Params.SRF_HEX).Vz;
                    txtHEX_Hx.Value = (value as Params.SRF_HEX).Hx;
                    txtHEX_Hy.Value = (value as Params.SRF_HEX).Hy;
                    txtHEX_Hz.Value = (value as Params.SRF_HEX).Hz;
                    txtHEX_Rx.Value = (value as Params.SRF_HEX).Rx;
                    txtHEX_Ry.Value = (value as Params.SRF_HEX).Ry;
                    txtHEX_Rz.Value = (value as Params.SRF_HEX).Rz;
                    // S and T are shown for reference only. The Surface getter recomputes them
                    // from H, R and the direction, so values typed into these boxes are discarded
                    // on the next read.
                    txtHEX_Sx.Value = (value as Params.SRF_HEX).Sx;
                    txtHEX_Sy.Value = (value as Params.SRF_HEX).Sy;
                    txtHEX_Sz.Value = (value as Params.SRF_HEX).Sz;
                    txtHEX_Tx.Value = (value as Params.SRF_HEX).Tx;
                    txtHEX_Ty.Value = (value as Params.SRF_HEX).Ty;
                    txtHEX_Tz.Value = (value as Params.SRF_HEX).Tz;
                    // Both buttons are set explicitly so they never disagree. Whichever becomes
                    // checked can raise its Checked handler, and so OnHEXChangeed, during the
                    // load.
                    rdbHexLeft.IsChecked = (value as Params.SRF_HEX).LeftDir;
                    rdbHexRight.IsChecked = !(value as Params.SRF_HEX).LeftDir;
                    break;
                case "GQ":
                    txtGQ_A.Value = (value as Params.SRF_GQ).A;
                    txtGQ_B.Value = (value as Params.SRF_GQ).B;
                    txtGQ_C.Value = (value as Params.SRF_GQ).C;
                    txtGQ_D.Value = (value as Params.SRF_GQ).D;
                    txtGQ_E.Value = (value as Params.SRF_GQ).E;
                    txtGQ_F.Value = (value as Params.SRF_GQ).F;
                    txtGQ_G.Value = (value as Params.SRF_GQ).G;
                    txtGQ_H.Value = (value as Params.SRF_GQ).H;
                    txtGQ_J.Value = (value as Params.SRF_GQ).J;
                    txtGQ_K.Value = (value as Params.SRF_GQ).K;
                    break;
                // Unknown kinds leave every box unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Each multi-box panel has a Tab handler like this one, which moves focus to the next box
        /// in a fixed loop and wraps from the last box back to the first. Here the loop is A, B, C,
        /// D, then A again. Keys other than Tab, and senders outside the list, do nothing.
        /// </summary>
        private void txtP_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtP_A)
                {
                    txtP_B.Focus();
                }
                else if ((sender as TextBox) == txtP_B)
                {
                    txtP_C.Focus();
                }
                else if ((sender as TextBox) == txtP_C)
                {
                    txtP_D.Focus();
                }
                else if ((sender as TextBox) == txtP_D)
                {
                    txtP_A.Focus();
                }
            }
        }

        /// <summary>
        /// The loop is X, Y, Z, R, which is why FocusFirst starts S on txtS_X.
        /// </summary>
        private void txtS_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtS_X)
                {
                    txtS_Y.Focus();
                }
                else if ((sender as TextBox) == txtS_Y)
                {
                    txtS_Z.Focus();
                }
                else if ((sender as TextBox) == txtS_Z)
                {
                    txtS_R.Focus();
                }
                else if ((sender as TextBox) == txtS_R)
                {
                    txtS_X.Focus();
                }
            }
        }

        /// <summary>
        /// Two-box loop for SX: the coordinate box, then R, then back. SY and SZ below follow the
        /// same pattern with their own axis.
        /// </summary>
        private void txtSX_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtSX_X)
                {
                    txtSX_R.Focus();
                }
                else if ((sender as TextBox) == txtSX_R)
                {
                    txtSX_X.Focus();
                }
            }
        }

        private void txtSY_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtSY_Y)
                {
                    txtSY_R.Focus();
                }
                else if ((sender as TextBox) == txtSY_R)
                {
                    txtSY_Y.Focus();
                }
            }
        }

        private void txtSZ_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtSZ_Z)
                {
                    txtSZ_R.Focus();
                }
                else if ((sender as TextBox) == txtSZ_R)
                {
                    txtSZ_Z.Focus();
                }
            }
        }

        /// <summary>
        /// The loop is Y, Z, R. CPY and CPZ below follow the same pattern with their own pair of
        /// coordinates.
        /// </summary>
        private void txtCPX_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtCPX_Y)
                {
                    txtCPX_Z.Focus();
                }
                else if ((sender as TextBox) == txtCPX_Z)
                {
                    txtCPX_R.Focus();
                }
                else if ((sender as TextBox) == txtCPX_R)
                {
                    txtCPX_Y.Focus();
                }
            }
        }

        private void txtCPY_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtCPY_X)
                {
                    txtCPY_Z.Focus();
                }
                else if ((sender as TextBox) == txtCPY_Z)
                {
                    txtCPY_R.Focus();
                }
                else if ((sender as TextBox) == txtCPY_R)
                {
                    txtCPY_X.Focus();
                }
            }
        }

        private void txtCPZ_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtCPZ_X)
                {
                    txtCPZ_Y.Focus();
                }
                else if ((sender as TextBox) == txtCPZ_Y)
                {
                    txtCPZ_R.Focus();
                }
                else if ((sender as TextBox) == txtCPZ_R)
                {
                    txtCPZ_X.Focus();
                }
            }
        }

        /// <summary>
        /// The loop runs over V and then the three A vectors, x, y, z within each, twelve boxes in
        /// all, wrapping from A3z to Vx.
        /// </summary>
        private void txtAOP_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtAOP_Vx)
                {
                    txtAOP_Vy.Focus();
                }
                else if ((sender as TextBox) == txtAOP_Vy)
                {
                    txtAOP_Vz.Focus();
                }
                else if ((sender as TextBox) == txtAOP_Vz)
                {
                    txtAOP_A1x.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A1x)
                {
                    txtAOP_A1y.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A1y)
                {
                    txtAOP_A1z.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A1z)
                {
                    txtAOP_A2x.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A2x)
                {
                    txtAOP_A2y.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A2y)
                {
                    txtAOP_A2z.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A2z)
                {
                    txtAOP_A3x.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A3x)
                {
                    txtAOP_A3y.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A3y)
                {
                    txtAOP_A3z.Focus();
                }
                else if ((sender as TextBox) == txtAOP_A3z)
                {
                    txtAOP_Vx.Focus();
                }
            }
        }

        /// <summary>
        /// The loop is Xmin, Xmax, Ymin, Ymax, Zmin, Zmax, the same order as the SRF_RPP
        /// constructor arguments in the getter.
        /// </summary>
        private void txtRPP_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtRPP_Xmin)
                {
                    txtRPP_Xmax.Focus();
                }
                else if ((sender as TextBox) == txtRPP_Xmax)
                {
                    txtRPP_Ymin.Focus();
                }
                else if ((sender as TextBox) == txtRPP_Ymin)
                {
                    txtRPP_Ymax.Focus();
                }
                else if ((sender as TextBox) == txtRPP_Ymax)
                {
                    txtRPP_Zmin.Focus();
                }
                else if ((sender as TextBox) == txtRPP_Zmin)
                {
                    txtRPP_Zmax.Focus();
                }
                else if ((sender as TextBox) == txtRPP_Zmax)
                {
                    txtRPP_Xmin.Focus();
                }
            }
        }

        /// <summary>
        /// The loop is V, then H, then R, seven boxes in all, matching the SRF_CYL argument order.
        /// </summary>
        private void txtCYL_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtCYL_Vx)
                {
                    txtCYL_Vy.Focus();
                }
                else if ((sender as TextBox) == txtCYL_Vy)
                {
                    txtCYL_Vz.Focus();
                }
                else if ((sender as TextBox) == txtCYL_Vz)
                {
                    txtCYL_Hx.Focus();
                }
                else if ((sender as TextBox) == txtCYL_Hx)
                {
                    txtCYL_Hy.Focus();
                }
                else if ((sender as TextBox) == txtCYL_Hy)
                {
                    txtCYL_Hz.Focus();
                }
                else if ((sender as TextBox) == txtCYL_Hz)
                {
                    txtCYL_R.Focus();
                }
                else if ((sender as TextBox) == txtCYL_R)
                {
                    txtCYL_Vx.Focus();
                }
            }
        }

        /// <summary>
        /// The loop runs over V, H, R, S and T, fifteen boxes in all. It includes the S and T boxes
        /// even though the getter does not read them.
        /// </summary>
        private void txtHEX_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtHEX_Vx)
                {
                    txtHEX_Vy.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Vy)
                {
                    txtHEX_Vz.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Vz)
                {
                    txtHEX_Hx.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Hx)
                {
                    txtHEX_Hy.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Hy)
                {
                    txtHEX_Hz.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Hz)
                {
                    txtHEX_Rx.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Rx)
                {
                    txtHEX_Ry.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Ry)
                {
                    txtHEX_Rz.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Rz)
                {
                    txtHEX_Sx.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Sx)
                {
                    txtHEX_Sy.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Sy)
                {
                    txtHEX_Sz.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Sz)
                {
                    txtHEX_Tx.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Tx)
                {
                    txtHEX_Ty.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Ty)
                {
                    txtHEX_Tz.Focus();
                }
                else if ((sender as TextBox) == txtHEX_Tz)
                {
                    txtHEX_Vx.Focus();
                }
            }
        }

        /// <summary>
        /// The loop follows the same letter order as the SRF_GQ constructor arguments in the
        /// getter, wrapping from K back to A.
        /// </summary>
        private void txtGQ_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtGQ_A)
                {
                    txtGQ_B.Focus();
                }
                else if ((sender as TextBox) == txtGQ_B)
                {
                    txtGQ_C.Focus();
                }
                else if ((sender as TextBox) == txtGQ_C)
                {
                    txtGQ_D.Focus();
                }
                else if ((sender as TextBox) == txtGQ_D)
                {
                    txtGQ_E.Focus();
                }
                else if ((sender as TextBox) == txtGQ_E)
                {
                    txtGQ_F.Focus();
                }
                else if ((sender as TextBox) == txtGQ_F)
                {
                    txtGQ_G.Focus();
                }
                else if ((sender as TextBox) == txtGQ_G)
                {
                    txtGQ_H.Focus();
                }
                else if ((sender as TextBox) == txtGQ_H)
                {
                    txtGQ_J.Focus();
                }
                else if ((sender as TextBox) == txtGQ_J)
                {
                    txtGQ_K.Focus();
                }
                else if ((sender as TextBox) == txtGQ_K)
                {
                    txtGQ_A.Focus();
                }
            }
        }

        /// <summary>
        /// Raises OnHEXChangeed when this button's handler runs. The null test skips the call when
        /// there are no subscribers.
        /// </summary>
        private void rdbHexLeft_Checked(object sender, RoutedEventArgs e)
        {
            if (OnHEXChangeed != null)
            {
                OnHEXChangeed();
            }
        }

        /// <summary>
        /// Same raise for the right-hand option, so subscribers learn that the direction changed
        /// but not which way; they read rdbHexLeft or Surface to find out.
        /// </summary>
        private void rdbHexRight_Checked(object sender, RoutedEventArgs e)
        {
            if (OnHEXChangeed != null)
            {
                OnHEXChangeed();
            }
        }
    }
}
