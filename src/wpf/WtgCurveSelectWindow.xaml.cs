/*
 * A modal list dialog. The caller adds candidates in order with AddItem, shows the dialog, and on
 * a true DialogResult reads SelectedIndex to learn which entry was chosen. OK and double-click
 * close with true only when an item is selected; Cancel closes with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace EltaVex
{
    /// <summary>
    /// 导入WTG：文件含多个空气密度时，选择其中一组功率曲线
    /// </summary>
    public partial class WtgCurveSelectWindow : Window
    {
        /// <summary>选中项序号（与 AddItem 的顺序一致），未选为 -1</summary>
        public int SelectedIndex => LstItems.SelectedIndex;

        public WtgCurveSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>依次添加候选项</summary>
        public void AddItem(string text)
        {
            LstItems.Items.Add(text);
        }

        private void LstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK stays disabled until an item is selected.
            BtnOk.IsEnabled = LstItems.SelectedIndex >= 0;
        }

        /// <summary>双击 → 快捷确认</summary>
        private void LstItems_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (LstItems.SelectedIndex >= 0)
                DialogResult = true;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (LstItems.SelectedIndex >= 0)
                DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
