// Stand-in for the workstation's WPF controls (NovelQCGeneralControl, NovelImageControllerNS, ShareLibraryWPF.StyleChange)
// and for Xceed's DecimalUpDown (Extended.Wpf.Toolkit, not served here): plain WPF, only the members the plug-in uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using NovelImageObjectNS;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace NovelImageControllerNS
{
    /// <summary>
    /// 显示图像的第一帧(灰度)，可绕中心旋转
    /// </summary>
    public class NovelImageViewController : Image
    {
        public NovelImageViewController()
        {
            RenderTransformOrigin = new Point(0.5, 0.5);
        }
        public void LoadImage(NovelInstance inst)
        {
            ushort[] pixels = inst.Frames[0].GetPixelData<ushort>();
            int nMax = Math.Max(1, pixels.Max(p => (int)p));
            byte[] grey = pixels.Select(p => (byte)(p * 255 / nMax)).ToArray();
            Source = BitmapSource.Create(inst.Width, inst.Height, 96, 96, PixelFormats.Gray8, null, grey, inst.Width);
        }
        public void Rotate(float fAngle)
        {
            RenderTransform = new RotateTransform(fAngle);
        }
    }
}

namespace NovelQCGeneralControl
{
    public class NovelQCImagePanel : DockPanel
    {
        private readonly TextBlock m_title = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
        public string ImageViewTitle { get { return m_title.Text; } set { m_title.Text = value; } }
        public NovelImageControllerNS.NovelImageViewController ImageViewController { get; } = new NovelImageControllerNS.NovelImageViewController();
        public NovelQCImagePanel()
        {
            SetDock(m_title, Dock.Top);
            Children.Add(m_title);
            Children.Add(new Border { ClipToBounds = true, Child = ImageViewController });
        }
    }

    /// <summary>
    /// 数值表：行(键、标签)由XML模板文件给出，值按键填入
    /// </summary>
    public class NovelQCValueTablePanel : StackPanel
    {
        private readonly TextBlock m_title = new TextBlock { FontWeight = FontWeights.Bold };
        private readonly Grid m_table = new Grid();
        private readonly Dictionary<string, TextBlock> m_values = new Dictionary<string, TextBlock>();
        public string QCValueTableDisplayName { get { return m_title.Text; } set { m_title.Text = value; } }
        public NovelQCValueTablePanel()
        {
            m_table.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            m_table.ColumnDefinitions.Add(new ColumnDefinition());
            Children.Add(m_title);
            Children.Add(m_table);
        }
        public void LoadTableDataTemplateFile(string strFilePath)
        {
            foreach (XElement row in XDocument.Load(strFilePath).Root.Elements("Row"))
            {
                TextBlock label = new TextBlock { Text = (string)row.Attribute("Label"), Margin = new Thickness(0, 0, 12, 0) };
                TextBlock value = new TextBlock();
                m_table.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(label, m_table.RowDefinitions.Count - 1);
                Grid.SetRow(value, m_table.RowDefinitions.Count - 1);
                Grid.SetColumn(value, 1);
                m_table.Children.Add(label);
                m_table.Children.Add(value);
                m_values[(string)row.Attribute("Key")] = value;
            }
        }
        public void SetValueData(string strKey, string strValue)
        {
            if (m_values.TryGetValue(strKey, out TextBlock value)) value.Text = strValue;
        }
    }
}

namespace ShareLibraryWPF
{
    public static class StyleChange
    {
        /// <summary>
        /// 工作站的文字样式
        /// </summary>
        public static void TextTextBlock(Control control)
        {
            control.FontFamily = new FontFamily("Microsoft YaHei");
            control.FontSize = 14;
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// 可编辑的十进制数值框，带增减按钮
    /// </summary>
    public class DecimalUpDown : DockPanel
    {
        private readonly TextBox m_text = new TextBox { MinWidth = 48 };
        private decimal? m_value;
        public decimal Increment { get; set; } = 1;
        public event RoutedPropertyChangedEventHandler<object> ValueChanged;
        /// <summary>
        /// Value is a plain CLR property, whereas in Xceed's DecimalUpDown it is a dependency
        /// property, so here it cannot be bound, styled or animated.
        /// </summary>
        public decimal? Value
        {
            get { return m_value; }
            set
            {
                if (m_value == value) return;
                object oldValue = m_value;
                m_value = value;
                m_text.Text = value?.ToString(CultureInfo.CurrentCulture) ?? "";
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(oldValue, value));
            }
        }
        public DecimalUpDown()
        {
            RepeatButton up = new RepeatButton { Content = "▲", FontSize = 8 };
            RepeatButton down = new RepeatButton { Content = "▼", FontSize = 8 };
            up.Click += (sender, e) => Value = (Value ?? 0) + Increment;
            down.Click += (sender, e) => Value = (Value ?? 0) - Increment;
            m_text.LostFocus += (sender, e) => CommitText();
            m_text.KeyDown += (sender, e) => { if (e.Key == Key.Enter) CommitText(); };
            StackPanel buttons = new StackPanel();
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            SetDock(buttons, Dock.Right);
            Children.Add(buttons);
            Children.Add(m_text);
        }
        private void CommitText()
        {
            if (decimal.TryParse(m_text.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal value)) Value = value;
            else m_text.Text = m_value?.ToString(CultureInfo.CurrentCulture) ?? "";
        }
    }
}
