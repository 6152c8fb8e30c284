/*
 * A WPF user control for entering the parameters of one geometric surface at a time. Each child of
 * grdMain is a Border whose Tag holds a type code such as "P", "SX" or "HEX". Setting Type shows
 * only the matching Border and moves focus to its first box. Reading Surface builds a new SRF_
 * object from that panel's box values, while assigning Surface copies an object's fields back into
 * the boxes matching the object's own type. The Tab key handlers move focus around each panel's
 * boxes in a closed loop, wrapping from the last box back to the first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Params;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_SurfaceRegister.xaml
    /// </summary>
    public partial class UC_SurfaceRegister :UserControl 
    {
        /// <summary>
        /// Backing field for Type, holding the selected code. It stays null until Type is first
        /// assigned, so reading Surface before then falls into the default case and returns null.
        /// </summary>
        string type;
        public string Type
        {
            get { return type; }
            // The field is stored before SelectSurface runs, because FocusFirst reads Type and
            // needs the new code. Assigning the same code again still re-runs the show and hide
            // pass and the focus step.
            set { type = value; SelectSurface(value); }
        }

        public UC_SurfaceRegister()
        {
            // The generated call creates grdMain and every txt box from the XAML. Type and Surface
            // both use those fields, so they can only be used after the constructor has finished.
            InitializeComponent();
        }
        /// <summary>
        /// Shows the panel whose Tag equals Name and hides every other one. The foreach casts each
        /// child of grdMain to Border, so any child of another type would throw
        /// InvalidCastException. Hidden, unlike Collapsed, keeps the hidden panels' layout space.
        /// </summary>
        private void SelectSurface(string Name)
        {
            Border br = null;
            // All panels are hidden during the loop, so an unknown code leaves nothing visible. If
            // two Borders share a tag, the later one wins and the earlier one stays hidden.
            foreach (Border border in grdMain.Children)
            {
                border.Visibility = Visibility.Hidden;
                // Concatenating with "" turns a null Tag into "" and any other Tag into its
                // ToString text. A Border with no Tag therefore matches only when Name is "".
                if (border.Tag + "" == Name)
                    br = border;
            }
            if (br != null)
                br.Visibility = Visibility.Visible;
            // Runs after the visibility change, so focus lands on a box inside the panel that was
            // just shown.
            FocusFirst();
        }
        /// <summary>
        /// Focuses the entry box chosen for the current Type. This box is the start of the panel's
        /// Tab loop, not always the first constructor argument of its surface. For "S" it focuses
        /// X, although SRF_S takes R first, matching the loop X, Y, Z, R. An unknown or null Type
        /// focuses nothing.
        /// </summary>
        void FocusFirst()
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
                    // For "CPX" the loop starts at Y, because that panel has Y, Z and R boxes and
                    // no X box.
                    txtCPX_Y.Focus();
                    break;
                case "CPY":
                    // For "CPY" the loop starts at X, because that panel has X, Z and R boxes and
                    // no Y box.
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
                // Unrecognised codes leave focus wherever it already was.
                default:
                    break;
            }
        }

        /// <summary>
        /// Each read builds a fresh surface object from the box values of the panel chosen by Type,
        /// not of whichever panel is visible. An unrecognised or null Type returns null. Readers
        /// must check for null before use.
        /// </summary>
        public Surface Surface
        {
            get
            {
                switch (Type)
                {
                    case "P":
                        return new SRF_P(txtP_A.Value, txtP_B.Value, txtP_C.Value, txtP_D.Value);
                    case "PX":
                        return new SRF_PX(txtPX_D.Value);
                    case "PY":
                        return new SRF_PY(txtPY_D.Value);
                    case "PZ":
                        return new SRF_PZ(txtPZ_D.Value);
                    case "S":
                        // SRF_S takes the radius first and then the centre, while the tab and
                        // focus order starts at X. For example, R=2, X=1, Y=0, Z=0 becomes
                        // SRF_S(2, 1, 0, 0).
                        return new SRF_S(txtS_R.Value, txtS_X.Value, txtS_Y.Value, txtS_Z.Value);
                    case "SO":
                        return new SRF_SO(txtSO_R.Value);
                    case "SX":
                        return new SRF_SX(txtSX_R.Value, txtSX_X.Value);
                    case "SY":
                        return new SRF_SY(txtSY_R.Value, txtSY_Y.Value);
                    case "SZ":
                        return new SRF_SZ(txtSZ_R.Value, txtSZ_Z.Value);
                    case "CPX":
                        // The argument order for these cylinder kinds is the two coordinates first
                        // and the radius last. LoadSurface fills the same boxes in the reverse
                        // order, which does not affect the result.
                        return new SRF_CPX(txtCPX_Y.Value, txtCPX_Z.Value, txtCPX_R.Value);
                    case "CPY":
                        return new SRF_CPY(txtCPY_X.Value, txtCPY_Z.Value, txtCPY_R.Value);
                    case "CPZ":
                        return new SRF_CPZ(txtCPZ_X.Value, txtCPZ_Y.Value, txtCPZ_R.Value);
                    case "CX":
                        return new SRF_CX(txtCX_R.Value);
                    case "CY":
                        return new SRF_CY(txtCY_R.Value);
                    case "CZ":
                        return new SRF_CZ(txtCZ_R.Value);
                    case "AOP":
                        // Passes twelve values in order: the V triple, then A1, A2 and A3, each
                        // given as x, y, z.
                        return new SRF_AOP(txtAOP_Vx.Value,
                                           txtAOP_Vy.Value,
                                           txtAOP_Vz.Value,
                                           txtAOP_A1x.Value,
                                           txtAOP_A1y.Value,
                                           txtAOP_A1z.Value,
                                           txtAOP_A2x.Value,
                                           txtAOP_A2y.Value,
                                           txtAOP_A2z.Value,
                                           txtAOP_A3x.Value,
                                           txtAOP_A3y.Value,
                                           txtAOP_A3z.Value);
                    case "CYL":
                        // Passes the V triple, then the H triple, then the radius R, for seven
                        // values in all.
                        return new SRF_CYL(txtCYL_Vx.Value,
                                           txtCYL_Vy.Value,
                                           txtCYL_Vz.Value,
                                           txtCYL_Hx.Value,
                                           txtCYL_Hy.Value,
                                           txtCYL_Hz.Value,
                                           txtCYL_R.Value);
                    case "RPP":
                        // Passes values in min and max pairs per axis, in the order Xmin, Xmax,
                        // Ymin, Ymax, Zmin, Zmax, not all minimums first.
                        return new SRF_RPP(txtRPP_Xmin.Value,
                                           txtRPP_Xmax.Value,
                                           txtRPP_Ymin.Value,
                                           txtRPP_Ymax.Value,
                                           txtRPP_Zmin.Value,
                                           txtRPP_Zmax.Value);
                    case "HEX":
                        // Passes fifteen values: the V, H, R, S and T triples, each given as x, y,
                        // z.
                        return new SRF_HEX(txtHEX_Vx.Value,
                                           txtHEX_Vy.Value,
                                           txtHEX_Vz.Value,
                                           txtHEX_Hx.Value,
                                           txtHEX_Hy.Value,
                                           txtHEX_Hz.Value,
                                           txtHEX_Rx.Value,
                                           txtHEX_Ry.Value,
                                           txtHEX_Rz.Value,
                                           txtHEX_Sx.Value,
                                           txtHEX_Sy.Value,
                                           txtHEX_Sz.Value,
                                           txtHEX_Tx.Value,
                                           txtHEX_Ty.Value,
                                           txtHEX_Tz.Value);
                    default:
                        return null;
                }
            }
            // Assigning a surface only fills boxes. It does not change Type or the visible panel.
            // Reading Surface back afterwards returns values from the panel chosen by Type, which
            // may differ from the type that was assigned.
            set
            {
                LoadSurface(value);
            }
        }
        /// <summary>
        /// Chooses boxes by the surface's own Type string, then casts it with "as" to the matching
        /// SRF_ class. A null value throws when Type is read. A Type string that disagrees with the
        /// object's class makes the cast null, and the next member access then throws. Boxes of
        /// other types keep their earlier values, and an unknown Type changes nothing.
        /// </summary>
        private void LoadSurface(Surface value)
        {
            switch (value.Type)
            {
                case "P":
                    // Each line casts again instead of keeping one typed local. The effect is the
                    // same, because the cast always yields the same reference.
                    this.txtP_A.Value = (value as SRF_P).a;
                    this.txtP_B.Value = (value as SRF_P).b;
                    this.txtP_C.Value = (value as SRF_P).c;
                    this.txtP_D.Value = (value as SRF_P).d;
                    break;
                case "PX":
                    this.txtPX_D.Value = (value as SRF_PX).d;
                    break;
                case "PY":
                    this.txtPY_D.Value = (value as SRF_PY).d;
                    break;
                case "PZ":
                    this.txtPZ_D.Value = (value as SRF_PZ).d;
                    break;
                case "S":
                    // Fields are read in field order rather than in panel order. For example, R is
                    // written before x, y and z here, and only the final box values matter.
                    this.txtS_R.Value = (value as SRF_S).R;
                    this.txtS_X.Value = (value as SRF_S).x;
                    this.txtS_Y.Value = (value as SRF_S).y;
                    this.txtS_Z.Value = (value as SRF_S).z;
                    break;
                case "SO":
                    this.txtSO_R.Value = (value as SRF_SO).R;
                    break;
                case "SX":
                    this.txtSX_R.Value = (value as SRF_SX).R;
                    this.txtSX_X.Value = (value as SRF_SX).x;
                    break;
                case "SY":
                    this.txtSY_R.Value = (value as SRF_SY).R;
                    this.txtSY_Y.Value = (value as SRF_SY).y;
                    break;
                case "SZ":
                    this.txtSZ_R.Value = (value as SRF_SZ).R;
                    this.txtSZ_Z.Value = (value as SRF_SZ).z;
                    break;
                case "CPX":
                    // The three boxes for this kind come from R and the two coordinate fields,
                    // with no third axis stored.
                    this.txtCPX_R.Value = (value as SRF_CPX).R;
                    this.txtCPX_Y.Value = (value as SRF_CPX).y;
                    this.txtCPX_Z.Value = (value as SRF_CPX).z;
                    break;
                case "CPY":
                    this.txtCPY_R.Value = (value as SRF_CPY).R;
                    this.txtCPY_X.Value = (value as SRF_CPY).x;
                    this.txtCPY_Z.Value = (value as SRF_CPY).z;
                    break;
                case "CPZ":
                    this.txtCPZ_R.Value = (value as SRF_CPZ).R;
                    this.txtCPZ_X.Value = (value as SRF_CPZ).x;
                    this.txtCPZ_Y.Value = (value as SRF_CPZ).y;
                    break;
                case "CX":
                    this.txtCX_R.Value = (value as SRF_CX).R;
                    break;
                case "CY":
                    this.txtCY_R.Value = (value as SRF_CY).R;
                    break;
                case "CZ":
                    this.txtCZ_R.Value = (value as SRF_CZ).R;
                    break;
                case "AOP":
                    // Copies all twelve AOP values, the V triple and the A1 to A3 triples, into
                    // the boxes Surface reads from.
                    this.txtAOP_Vx.Value = (value as SRF_AOP).Vx;
                    this.txtAOP_Vy.Value = (value as SRF_AOP).Vy;
                    this.txtAOP_Vz.Value = (value as SRF_AOP).Vz;
                    this.txtAOP_A1x.Value = (value as SRF_AOP).A1x;
                    this.txtAOP_A1y.Value = (value as SRF_AOP).A1y;
                    this.txtAOP_A1z.Value = (value as SRF_AOP).A1z;
                    this.txtAOP_A2x.Value = (value as SRF_AOP).A2x;
                    this.txtAOP_A2y.Value = (value as SRF_AOP).A2y;
                    this.txtAOP_A2z.Value = (value as SRF_AOP).A2z;
                    this.txtAOP_A3x.Value = (value as SRF_AOP).A3x;
                    this.txtAOP_A3y.Value = (value as SRF_AOP).A3y;
                    this.txtAOP_A3z.Value = (value as SRF_AOP).A3z;
                    break;
                case "CYL":
                    this.txtCYL_Vx.Value = (value as SRF_CYL).Vx;
                    this.txtCYL_Vy.Value = (value as SRF_CYL).Vy;
                    this.txtCYL_Vz.Value = (value as SRF_CYL).Vz;
                    this.txtCYL_Hx.Value = (value as SRF_CYL).Hx;
                    this.txtCYL_Hy.Value = (value as SRF_CYL).Hy;
                    this.txtCYL_Hz.Value = (value as SRF_CYL).Hz;
                    this.txtCYL_R.Value = (value as SRF_CYL).R;
                    break;
                case "RPP":
                    // Field names map one-to-one to the box names, so a value loaded here and read
                    // back through Surface keeps its position in the SRF_RPP argument list.
                    this.txtRPP_Xmin.Value = (value as SRF_RPP).Xmin;
                    this.txtRPP_Xmax.Value = (value as SRF_RPP).Xmax;
                    this.txtRPP_Ymin.Value = (value as SRF_RPP).Ymin;
                    this.txtRPP_Ymax.Value = (value as SRF_RPP).Ymax;
                    this.txtRPP_Zmin.Value = (value as SRF_RPP).Zmin;
                    this.txtRPP_Zmax.Value = (value as SRF_RPP).Zmax;
                    break;
                case "HEX":
                    // Copies all fifteen HEX values, the V, H, R, S and T triples, into the boxes
                    // used by the Surface getter.
                    this.txtHEX_Vx.Value = (value as SRF_HEX).Vx;
                    this.txtHEX_Vy.Value = (value as SRF_HEX).Vy;
                    this.txtHEX_Vz.Value = (value as SRF_HEX).Vz;
                    this.txtHEX_Hx.Value = (value as SRF_HEX).Hx;
                    this.txtHEX_Hy.Value = (value as SRF_HEX).Hy;
                    this.txtHEX_Hz.Value = (value as SRF_HEX).Hz;
                    this.txtHEX_Rx.Value = (value as SRF_HEX).Rx;
                    this.txtHEX_Ry.Value = (value as SRF_HEX).Ry;
                    this.txtHEX_Rz.Value = (value as SRF_HEX).Rz;
                    this.txtHEX_Sx.Value = (value as SRF_HEX).Sx;
                    this.txtHEX_Sy.Value = (value as SRF_HEX).Sy;
                    this.txtHEX_Sz.Value = (value as SRF_HEX).Sz;
                    this.txtHEX_Tx.Value = (value as SRF_HEX).Tx;
                    this.txtHEX_Ty.Value = (value as SRF_HEX).Ty;
                    this.txtHEX_Tz.Value = (value as SRF_HEX).Tz;
                    break;
                // Unknown types leave every box unchanged. No exception is raised.
                default:
                    break;
            }
        }
        #region Event handlers.
        /// <summary>
        /// On Tab, moves focus to the next box of the P panel, in the loop A, B, C, D, then back to
        /// A. The sender is compared by reference after an "as" cast, so a sender from outside this
        /// panel matches nothing and focus is left alone. The handler does not set e.Handled.
        /// </summary>
        private void txtP_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtP_A)
                    txtP_B.Focus();

                else if((sender as TextBox) == txtP_B)
                    txtP_C.Focus();

                else if ((sender as TextBox) == txtP_C)
                    txtP_D.Focus();

                else if ((sender as TextBox) == txtP_D)
                    txtP_A.Focus();
            }
        }

        /// <summary>
        /// The sphere loop runs X, Y, Z, R and back to X. This is the same starting box that
        /// FocusFirst picks for "S".
        /// </summary>
        private void txtS_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtS_X)
                    txtS_Y.Focus();

                else if ((sender as TextBox) == txtS_Y)
                    txtS_Z.Focus();

                else if ((sender as TextBox) == txtS_Z)
                    txtS_R.Focus();

                else if ((sender as TextBox) == txtS_R)
                    txtS_X.Focus();
            }
        }

        /// <summary>
        /// Two-box panel, so Tab just toggles between X and R. The SY and SZ handlers follow the
        /// same pattern with their own axis box.
        /// </summary>
        private void txtSX_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtSX_X)
                    txtSX_R.Focus();
                else if ((sender as TextBox) == txtSX_R)
                    txtSX_X.Focus();
            }
        }

        /// <summary>
        /// Toggles focus between the Y and R boxes of the SY panel.
        /// </summary>
        private void txtSY_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtSY_Y)
                    txtSY_R.Focus();
                else if ((sender as TextBox) == txtSY_R)
                    txtSY_Y.Focus();
            }
        }

        /// <summary>
        /// Toggles focus between the Z and R boxes of the SZ panel.
        /// </summary>
        private void txtSZ_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtSZ_Z)
                    txtSZ_R.Focus();
                else if ((sender as TextBox) == txtSZ_R)
                    txtSZ_Z.Focus();
            }
        }

        /// <summary>
        /// Loops Y, Z, R and back to Y. It starts at the box FocusFirst picks for "CPX".
        /// </summary>
        private void txtCPX_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtCPX_Y)
                    txtCPX_Z.Focus();

                else if ((sender as TextBox) == txtCPX_Z)
                    txtCPX_R.Focus();

                else if ((sender as TextBox) == txtCPX_R)
                    txtCPX_Y.Focus();
            }
        }

        /// <summary>
        /// Loops X, Z, R and back to X, skipping Y, which this panel does not have.
        /// </summary>
        private void txtCPY_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtCPY_X)
                    txtCPY_Z.Focus();

                else if ((sender as TextBox) == txtCPY_Z)
                    txtCPY_R.Focus();

                else if ((sender as TextBox) == txtCPY_R)
                    txtCPY_X.Focus();
            }
        }

        /// <summary>
        /// Loops X, Y, R and back to X. These are the three boxes of the CPZ panel.
        /// </summary>
        private void txtCPZ_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtCPZ_X)
                    txtCPZ_Y.Focus();

                else if ((sender as TextBox) == txtCPZ_Y)
                    txtCPZ_R.Focus();

                else if ((sender as TextBox) == txtCPZ_R)
                    txtCPZ_X.Focus();
            }
        }

        /// <summary>
        /// Steps through the twelve AOP boxes in constructor order, from Vx to A3z, and A3z wraps
        /// to Vx. The else-if chain stops at the first matching box, so each key press moves focus
        /// only once.
        /// </summary>
        private void txtAOP_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtAOP_Vx)
                    txtAOP_Vy.Focus();
                else

                if ((sender as TextBox) == txtAOP_Vy)
                    txtAOP_Vz.Focus();
                else

                if ((sender as TextBox) == txtAOP_Vz)
                    txtAOP_A1x.Focus();
                else

                if ((sender as TextBox) == txtAOP_A1x)
                    txtAOP_A1y.Focus();
                else

                if ((sender as TextBox) == txtAOP_A1y)
                    txtAOP_A1z.Focus();
                else

                if ((sender as TextBox) == txtAOP_A1z)
                    txtAOP_A2x.Focus();
                else

                if ((sender as TextBox) == txtAOP_A2x)
                    txtAOP_A2y.Focus();
                else

                if ((sender as TextBox) == txtAOP_A2y)
                    txtAOP_A2z.Focus();
                else

                if ((sender as TextBox) == txtAOP_A2z)
                    txtAOP_A3x.Focus();
                else

                if ((sender as TextBox) == txtAOP_A3x)
                    txtAOP_A3y.Focus();
                else

                if ((sender as TextBox) == txtAOP_A3y)
                    txtAOP_A3z.Focus();
                else

                if ((sender as TextBox) == txtAOP_A3z)
                    txtAOP_Vx.Focus();
            }
        }

        /// <summary>
        /// Steps through the six RPP boxes in constructor order, from Xmin to Zmax, and Zmax wraps
        /// to Xmin.
        /// </summary>
        private void txtRPP_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtRPP_Xmin)
                    txtRPP_Xmax.Focus();
                else

                if ((sender as TextBox) == txtRPP_Xmax)
                    txtRPP_Ymin.Focus();
                else

                if ((sender as TextBox) == txtRPP_Ymin)
                    txtRPP_Ymax.Focus();
                else

                if ((sender as TextBox) == txtRPP_Ymax)
                    txtRPP_Zmin.Focus();
                else

                if ((sender as TextBox) == txtRPP_Zmin)
                    txtRPP_Zmax.Focus();
                else

                if ((sender as TextBox) == txtRPP_Zmax)
                    txtRPP_Xmin.Focus();
            }
        }

        /// <summary>
        /// Steps through Vx, Vy, Vz, Hx, Hy, Hz and R, then R wraps to Vx. This matches the SRF_CYL
        /// argument order.
        /// </summary>
        private void txtCYL_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtCYL_Vx)
                    txtCYL_Vy.Focus();
                else

                if ((sender as TextBox) == txtCYL_Vy)
                    txtCYL_Vz.Focus();
                else

                if ((sender as TextBox) == txtCYL_Vz)
                    txtCYL_Hx.Focus();
                else

                if ((sender as TextBox) == txtCYL_Hx)
                    txtCYL_Hy.Focus();
                else

                if ((sender as TextBox) == txtCYL_Hy)
                    txtCYL_Hz.Focus();
                else

                if ((sender as TextBox) == txtCYL_Hz)
                    txtCYL_R.Focus();
                else

                if ((sender as TextBox) == txtCYL_R)
                    txtCYL_Vx.Focus();
            }
        }

        /// <summary>
        /// Steps through the fifteen HEX boxes in the triple order V, H, R, S, T, each x, y, z, and
        /// Tz wraps to Vx. This matches the SRF_HEX argument order.
        /// </summary>
        private void txtHEX_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if ((sender as TextBox) == txtHEX_Vx)
                    txtHEX_Vy.Focus();
                else
                if ((sender as TextBox) == txtHEX_Vy)
                    txtHEX_Vz.Focus();
                else
                if ((sender as TextBox) == txtHEX_Vz)
                    txtHEX_Hx.Focus();
                else
                if ((sender as TextBox) == txtHEX_Hx)
                    txtHEX_Hy.Focus();
                else
                if ((sender as TextBox) == txtHEX_Hy)
                    txtHEX_Hz.Focus();
                else
                if ((sender as TextBox) == txtHEX_Hz)
                    txtHEX_Rx.Focus();
                else
                if ((sender as TextBox) == txtHEX_Rx)
                    txtHEX_Ry.Focus();
                else
                if ((sender as TextBox) == txtHEX_Ry)
                    txtHEX_Rz.Focus();
                else
                if ((sender as TextBox) == txtHEX_Rz)
                    txtHEX_Sx.Focus();
                else
                if ((sender as TextBox) == txtHEX_Sx)
                    txtHEX_Sy.Focus();
                else
                if ((sender as TextBox) == txtHEX_Sy)
                    txtHEX_Sz.Focus();
                else
                if ((sender as TextBox) == txtHEX_Sz)
                    txtHEX_Tx.Focus();
                else
                if ((sender as TextBox) == txtHEX_Tx)
                    txtHEX_Ty.Focus();
                else
                if ((sender as TextBox) == txtHEX_Ty)
                    txtHEX_Tz.Focus();
                else
                if ((sender as TextBox) == txtHEX_Tz)
                    txtHEX_Vx.Focus();
            }
        }

        #endregion

    }
}
