/*
 * Dialog prefilled with the stored key, the config file path and the API address. OK saves the key
 * and sets DialogResult to true, which ShowConfigDialog then returns.
 */
using System.Windows;

namespace EltaVex
{
    /// <summary>
    /// CDS API 配置窗口：输入个人访问令牌并保存到 CDS 客户端配置文件
    /// </summary>
    public partial class CDSConfigWindow : Window
    {
        public CDSConfigWindow()
        {
            InitializeComponent();
            TxtKey.Text = CDSConfigManager.ApiKey ?? "";
            TxtPath.Text = "保存位置: " + CDSConfigManager.ConfigPath + "\nAPI 地址: " + CDSConfigManager.ApiUrl;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // A blank key keeps the dialog open and writes nothing.
            if (string.IsNullOrWhiteSpace(TxtKey.Text))
            {
                MessageBox.Show("请输入个人访问令牌。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            CDSConfigManager.SaveApiKey(TxtKey.Text);
            DialogResult = true;
        }
    }
}
