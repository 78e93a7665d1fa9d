/*
 * TextBox with a grey placeholder hint, key filtering by InputType, a length limit applied after
 * each change, and three change events that carry the previous and current text. The hint is
 * stored as real Text, and its grey ForeColor is the only sign that it is showing: gaining focus
 * clears it, and losing focus with empty text restores it. Each KeyPress raises BeforeTextChanged
 * and then filters the character. Each TextChanged raises OnTextChanged, truncates to MaxLength,
 * raises AfterTextChanged and records the text as the new previous value.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Widget
{
    /// <summary>
    /// Immutable pair: the text recorded after the last change, and the text at the moment the
    /// event is raised.
    /// </summary>
    public class TextChangedEventArgs : EventArgs
    {
        public string BeforeText { get; }
        public string CurrentText { get; }

        public TextChangedEventArgs(string beforeText, string currentText)
        {
            this.BeforeText = beforeText;
            this.CurrentText = currentText;
        }
    }

    public class EditText : TextBox
    {
        // 宣告事件
        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> OnTextChanged;
        public event EventHandler<TextChangedEventArgs> AfterTextChanged;
        /// <summary>
        /// Text applies no key filter; NumberPassword filters like Number and also masks the
        /// characters.
        /// </summary>
        public enum InputTypes
        {
            Text,
            Number,
            NumberSigned,
            NumberDecimal,
            NumberPassword,
        }

        private string _hint = string.Empty;

        private Color _hintColor = Color.Gray;

        private Color _defaultTextColor;

        private InputTypes _inputType = InputTypes.Text;

        private int _maxLength = int.MaxValue;
        /// <summary>
        /// Text as of the end of the last HandleTextChanged; it starts as an empty string.
        /// </summary>
        private string _beforeTextChangedContent = "";

        public EditText()
        {
            // 保存原始文字顏色
            _defaultTextColor = this.ForeColor;
            // 顯示 Hint
            SetHint();

            // 當獲得焦點時，移除 Hint
            this.GotFocus += OnGotFocus;
            // 當失去焦點時，顯示 Hint（如果文字為空）
            this.LostFocus += OnLostFocus;
            // Handlers are attached after SetHint, so the initial hint assignment raises none of
            // the custom events.
            this.KeyPress += HandleKeyPress;
            this.TextChanged += HandleTextChanged;
        }

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            Regex isNumber = new Regex(@"^[^-]?\d+\d*$");
            string elseExpressions = Convert.ToChar(e.KeyChar).ToString();
            if (e.KeyChar != 8 && !isNumber.IsMatch(elseExpressions))
            {
                e.Handled = true;
            }
        }
        private void OnLostFocus(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
            {
                this.ForeColor = _hintColor;
                // Setting Text here raises TextChanged, so subscribers see the hint as the current
                // text.
                this.Text = _hint;
            }
        }

        private void OnGotFocus(object sender, EventArgs e)
        {
            // Any text shown in the hint colour counts as the hint here and is cleared on focus.
            if (this.ForeColor == _hintColor)
            {
                this.ForeColor = _defaultTextColor;
                this.Text = "";
            }
        }

        // 顯示 Hint 並更改文字顏色
        private void SetHint()
        {
            this.ForeColor = _hintColor;
            this.Text = _hint;
        }

        public string Hint
        {
            get { return _hint; }
            set
            {
                // If the old hint is on display, it is replaced with the new one; this Text change
                // also raises the change events.
                if (this.ForeColor == _hintColor && this.Text == _hint) this.Text = value; // 正显示的 Hint 一同更新
                _hint = value;
                this.Invalidate(); // 重繪控制項以反映更改
            }
        }

        public InputTypes InputType
        {
            get { return _inputType; }
            set
            {
                _inputType = value;
                ApplyInputType();
            }
        }


        /// <summary>
        /// Applied in HandleTextChanged by truncation, not by the base TextBox limit; the default
        /// int.MaxValue means no limit.
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
            }
        }

        /// <summary>
        /// Only NumberPassword masks input; every other type turns masking off.
        /// </summary>
        private void ApplyInputType()
        {
            switch (_inputType)
            {
                case InputTypes.Number:
                case InputTypes.NumberSigned:
                case InputTypes.NumberDecimal:
                    this.UseSystemPasswordChar = false;
                    break;
                case InputTypes.NumberPassword:
                    this.UseSystemPasswordChar = true;
                    break;
                default:
                    this.UseSystemPasswordChar = false;
                    break;
            }
        }

        private void Number_KeyPress(KeyPressEventArgs e)
        {
            // Control characters such as Backspace pass, so editing keys keep working.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }
        private void NumberSigned_KeyPress(KeyPressEventArgs e)
        {
            // '-' is accepted at any position and any number of times; the text as a whole is not
            // checked, and '.' in NumberDecimal is handled the same way.
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != '-' && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void NumberDecimal_KeyPress(KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != '.' && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void OnKeyPressByInputType(KeyPressEventArgs evt)
        {
            switch (_inputType)
            {
                case InputTypes.Number:
                    Number_KeyPress(evt);
                    break;
                case InputTypes.NumberSigned:
                    NumberSigned_KeyPress(evt);
                    break;
                case InputTypes.NumberDecimal:
                    NumberDecimal_KeyPress(evt);
                    break;
                case InputTypes.NumberPassword:
                    Number_KeyPress(evt);
                    break;
            }
        }

        /// <summary>
        /// Fires for every key press, including keys the filter then rejects; both texts are
        /// usually equal, because the key has not been applied yet.
        /// </summary>
        private void HandleKeyPress(object sender, KeyPressEventArgs e)
        {
            // 调用 BeforeTextChanged 事件
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(_beforeTextChangedContent, Text));
            OnKeyPressByInputType(e);
        }

        private void HandleTextChanged(object sender, EventArgs e)
        {
            // 调用 OnTextChanged 事件
            OnTextChanged?.Invoke(this, new TextChangedEventArgs( _beforeTextChangedContent, Text ));

            // 设置最大字符数
            if (Text.Length > _maxLength)
            {
                // For example, with a limit of 5, typing to "abcdef" sets Text to "abcde". This
                // re-enters the handler and raises OnTextChanged and AfterTextChanged for "abcde",
                // after which the outer call places the caret at the end and raises
                // AfterTextChanged again.
                Text = Text.Substring(0, _maxLength);
                SelectionStart = _maxLength;
            }

            // 调用 AfterTextChanged 事件
            AfterTextChanged?.Invoke(this, new TextChangedEventArgs( _beforeTextChangedContent, Text ));

            // 保存编辑前文字的内容
            _beforeTextChangedContent = Text;

        }
    }
}
