/*
 * An About panel implementing DialogInterface. It shows a fixed multi-line text. Its back button
 * collapses the panel and then raises OnClosed. The DialogInterface methods Apply, Open and Cancel
 * all throw NotSupportedException, so this page can only be shown by changing its visibility and
 * dismissed through its back button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for PG_About.xaml
    /// </summary>
    public partial class PG_About : UserControl, DialogInterface
    {
        public PG_About()
        {
            this.InitializeComponent();
            UC_AboutTxt.Text = " شهید دکتر نام نمونه از بنیان گذاران مرکز نمونه در سازمان نمونه می باشند. \nاین بسته تحقیقاتی یکی از نتایج تولیدات این مرکز است که به روح این شهید بزرگوار تقدیم می گردد. \n\n در صورت تمایل به دریافت یک بسته حاوی لوح فشرده بصورت رایگان،\n تلفن تماس و آدرس پستی خود را به آدرس الکترونیکی شرکت ارسال نمایید. \n\nآدرس الکترونیکی: info@company.example";
        }

        #region - Event
        /// <summary>
        /// The add and remove accessors read the current delegate, build the combined or reduced
        /// delegate, and swap it in with CompareExchange. If another thread changed the field
        /// between the read and the swap, they retry.
        /// </summary>
        private Closed closedCallback;
        public event Closed OnClosed
        {
            add
            {
                Closed d;
                do
                {
                    d = closedCallback;
                }
                while (System.Threading.Interlocked.CompareExchange<Closed>(ref closedCallback, (Closed)Delegate.Combine(d, value), d) != d);
            }
            remove
            {
                Closed d;
                do
                {
                    d = closedCallback;
                }
                while (System.Threading.Interlocked.CompareExchange<Closed>(ref closedCallback, (Closed)Delegate.Remove(d, value), d) != d);
            }
        }
        /// <summary>
        /// Same compare-and-swap accessor pattern as OnClosed.
        /// </summary>
        private Opening openingCallback;
        public event Opening OnOpening
        {
            add
            {
                Opening d;
                do
                {
                    d = openingCallback;
                }
                while (System.Threading.Interlocked.CompareExchange<Opening>(ref openingCallback, (Opening)Delegate.Combine(d, value), d) != d);
            }
            remove
            {
                Opening d;
                do
                {
                    d = openingCallback;
                }
                while (System.Threading.Interlocked.CompareExchange<Opening>(ref openingCallback, (Opening)Delegate.Remove(d, value), d) != d);
            }
        }

        #endregion

        /// <summary>
        /// The panel is hidden before handlers run, so they already see the collapsed state. With
        /// no subscribers, only the collapse happens.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
            if (closedCallback != null)
                closedCallback(this);
        }

        /// <summary>
        /// Throws NotSupportedException, so callers must not drive this page through Apply, Open or
        /// Cancel.
        /// </summary>
        public bool Apply()
        {
            throw new NotSupportedException();
        }

        public void Open(Border dialog, Border mask, DialogInterface show)
        {
            throw new NotSupportedException();
        }

        public void Cancel()
        {
            throw new NotSupportedException();
        }
    }
}
