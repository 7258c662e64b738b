/*
 * A touch-screen cash calculator dialog. On-screen digits, keyboard keys and amount buttons all
 * write into the txtResult label through setText. Whether input replaces or extends the display
 * depends on the shared flags isDone, isSecond, isDecimal and bNIS_Dominate. Operator keys store
 * the first operand and an op code, and doEquals passes both operands to Calc, whose result goes
 * back through setText. OK finishes any pending operation, converts the display to decimal and
 * closes with DialogResult.OK, after which callers read dResult or iResult.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Threading; 
using System.Drawing.Imaging;

namespace GarbeZa.Forms
{
	public partial class DlgCashCalculator : Form
    {
        /// <summary>
        /// Set after an amount button press. While true, the next amount button adds to the
        /// display, and any setText input clears the display first.
        /// </summary>
        private bool bNIS_Dominate;
        //Calculator Variables
		private eDlgDigits_t _eDlgDigits;
		/// <summary>
		/// True when the display holds a finished result or a preloaded amount, so the next setText
		/// replaces the text instead of appending to it.
		/// </summary>
		private bool isDone;
		/// <summary>
		/// True right after an operator is chosen, so the next digit or amount starts the second
		/// operand by replacing the display.
		/// </summary>
		private bool isSecond;
		/// <summary>
		/// Set once a dot is typed in the current number, so setDecimal ignores further dots. Only
		/// the clear path and the isSecond branch of setText reset it.
		/// </summary>
		private bool isDecimal;
		private double mainNum1;
		private double mainNum2;
        /// <summary>
        /// Written only in btOK_Click; it is 0 when the display cannot be converted to decimal.
        /// </summary>
        private decimal _dRetVal;
		/// <summary>
		/// Op codes: 0 means no pending operation (Calc returns the second operand), 1 is add, 2
		/// subtract, 3 multiply, 4 divide.
		/// </summary>
		private int opMain; //Operation Calculator.
        private decimal _cInitAmount;
        private int _iInitAmount;

        /// <summary>
        /// a_eDlgDigits decides in DlgCalculator_Shown whether the operator and equal keys stay
        /// visible.
        /// </summary>
        public DlgCashCalculator( eDlgDigits_t a_eDlgDigits ) {
			InitializeComponent();
			_eDlgDigits = a_eDlgDigits;
			StartPosition = FormStartPosition.CenterParent;
		}

        /// <summary>
        /// Write-only preload, shown with N2, e.g. 1234.5 shows as 1,234.50 in a culture using
        /// comma grouping. isDone is set after setText so the next digit replaces this value rather
        /// than extending it.
        /// </summary>
        public decimal cInitAmount
        {
            set 
            { 
                _cInitAmount = value;
                setText(value.ToString("N2"));
                isDone = true;
                btOK.Select();
            }
        }

        /// <summary>
        /// Integer form of the preload, shown with plain ToString; the replace-on-next-digit rule
        /// is the same.
        /// </summary>
        public int iInitAmount
        {
            set
            {
                _iInitAmount = value;
                setText(value.ToString());
                isDone = true;
                btOK.Select();
            }
        }

        /// <summary>
        /// Meaningful only after OK has been pressed, since only btOK_Click assigns it.
        /// </summary>
        public decimal	dResult	{
			get	{ 
				return	( _dRetVal );
			}
		}

		public int	iResult	{
			get	{			
				// Convert.ToInt32 rounds a decimal to the nearest integer, with halves going to
				// the even value: 2.5 gives 2 and 3.5 gives 4. It throws for values outside the
				// int range.
				return( Convert.ToInt32( _dRetVal ));
			}
		}
		//----------
		private delegate void PostShownCallback();

		public void PostShownCallback_ThreadSafe() {
			// When called from a non-UI thread such as the timer's, the call is marshalled to the
			// form's thread with Invoke. Any exception from Invoke, for example when the window
			// handle no longer exists, is swallowed.
			if(this.InvokeRequired)	{				 
				PostShownCallback	a_PostCallback	= new PostShownCallback( this.PostShownCallback_ThreadSafe );

				try	{
					this.Invoke( a_PostCallback, null );
				}
				catch {}
				
			} else {
				btOK.Focus();
			}
		}


        /// <summary>
        /// Static, so one timer is shared by all instances of the dialog. Its handler stops it and
        /// moves focus to OK.
        /// </summary>
        private static System.Timers.Timer aTimerPostLoad;

        private void DlgCalculator_KeyDown(object sender, KeyEventArgs e) {
            switch( e.KeyCode ) {
                case Keys.Return:
                    break;
                    }
            if ( e.KeyValue >= 48 ) {
                int  iDigit    = e.KeyValue;
            }
        }

        private void OnPostLoadTimedEvent(Object source, System.Timers.ElapsedEventArgs e) {		//Call Post Load timer event
            try {
                // Stopping first makes the handler act once per start. The handler runs on a timer
                // thread, so focusing goes through the thread-safe callback.
                aTimerPostLoad.Stop();
                PostShownCallback_ThreadSafe();
            }
            catch (Exception) {
            }
        }

        //////////////////////////////////////////////////////////////// 
        private void bt_1_Click(object sender, EventArgs e)
        {
            // Each digit handler goes through setText so the replace/append rules apply the same
            // way as for typed keys.
            setText("1");
        }

        private void bt_Equal_Click(object sender, EventArgs e)
        {
            doEquals();
        }

        private void bt_Plus_Click(object sender, EventArgs e)
        {
            setOperator(1);
        }
        ////////////////////////////////////////////////////////////////
        private void DlgCalculator_Shown(object sender, EventArgs e) {
            // In any mode other than Calculator the arithmetic keys are hidden. The display is
            // narrowed to span from bt_1's left edge to bt_3's right edge: with the designer
            // positions, 565 + 64 - 425 = 204 pixels.
            if ( _eDlgDigits != eDlgDigits_t.Calculator ) {
                bt_Plus.Visible = bt_Minus.Visible = bt_Multiply.Visible = bt_Devide.Visible = bt_Equal.Visible = false;
                txtResult.Width = (bt_3.Left+bt_3.Width) - bt_1.Left;
            } 
        }

        /// <summary>
        /// Sets text to text.
        /// </summary>
        /// <param name="textset">teh string that the text gets assigned</param>
        public void setText(String textset) {
            // "clear" is a sentinel, so that literal text can never be appended. It resets the
            // flags but leaves mainNum1, mainNum2 and opMain as they are.
            if (textset == "clear") {
                txtResult.Text = "";
                isDone = false;
                isSecond = false;
                isDecimal = false;
                bNIS_Dominate = false;
            }
            else {
                // After amount buttons, typing starts a fresh number. The recursive clear resets
                // bNIS_Dominate, so it recurses only once.
                if (bNIS_Dominate) 
                    setText("clear");

                // isSecond is tested before isDone. For example, 12 then + sets isSecond, and
                // pressing 3 shows 3, not 123.
                if (isSecond) {
                    txtResult.Text = textset;
                    isSecond = false;
                    isDecimal = false;
                }
                else if (isDone) {
                    txtResult.Text = textset;
                    isDone = false;
                }
                else {
                    // Plain append: 1 then 2 gives 12.
                    txtResult.Text += textset;
                }
            }
            // Keeps focus on OK so that its KeyDown handler receives all keyboard input.
            btOK.Select();
        }
        /// <summary>
        /// Calculates the equation entered.
        /// </summary>
        /// <param name="num1">our first number entered by the user</param>
        /// <param name="num2">the number entered after an operator when pressed equals</param>
        /// <param name="op">the perator of the calculation, used to discover the answer</param>
        /// 
        public void Calc(double num1, double num2, int op)
        {
            // Stays 0 for an op code outside 0 to 4.
            double retNum = 0;
            switch (op)
            {
                case 0:
                    retNum = num2;
                    break;
                case 1:
                    retNum = num1 + num2;
                    break;
                case 2:
                    retNum = num1 - num2;
                    break;
                case 3:
                    retNum = num1 * num2;
                    break;
                case 4:
                    // Double division by zero yields infinity or NaN rather than throwing. OK then
                    // fails to convert that text and returns 0.
                    retNum = num1 / num2;
                    break;
            }
            // doEquals clears the display just before this call, so the result is appended to
            // empty text and replaces the old number.
            setText(retNum.ToString());
        }
        
        /// <summary>
        /// Executes the calculation when equals was is pressed
        /// </summary>
        /// 
        private void doEquals()
        {
            // Skipped while isDone is true, so pressing = again, or pressing OK on a preloaded
            // amount or result, leaves the display untouched.
            if (isDone == false)
            {
                try
                {
                    // Parse throws on an empty or non-numeric display. The catch then leaves the
                    // display, opMain and the flags unchanged.
                    mainNum2 = Double.Parse(txtResult.Text);
                    // Clearing before Calc also resets isDecimal and bNIS_Dominate. Trace: 12 + 3
                    // = gives mainNum1 12, opMain 1, mainNum2 3, so 15 is shown.
                    setText("clear");
                    Calc(mainNum1, mainNum2, opMain);
                    // Resetting to 0 means a later OK returns the displayed value unchanged.
                    opMain = 0;
                    isDone = true;
                }
                catch
                {
                    mainNum2 = 0;
                }
            }

        }       
        /// <summary>
        /// Switches the sign of the number in textbox
        /// </summary>
        /// 
        private void changeSign()
        {
            if (txtResult.Text.Length > 0)
            {
                double reverseNum = Double.Parse(txtResult.Text);
                reverseNum *= -1; 
                txtResult.Text = reverseNum.ToString();
            }
            btOK.Select();
        }
        
        /// <summary>
        /// Establishes the operator that was used to be then used to complete the
        /// equation when equals is pressed.
        /// </summary>
        /// <param name="operation">an integer is representsed based on what operator was pressed.</param>
        /// 
        private void setOperator(int operation)
        {
            // An empty or unparsable display is ignored. A pending operation with a typed second
            // operand is completed first. Then the display becomes the first operand and the
            // next digit starts the second, e.g. 12 + 3 = gives 15.
            double dNum;
            if (Double.TryParse(txtResult.Text, out dNum))
            {
                if (!isSecond && opMain != 0)
                    doEquals();
                opMain = operation;
                mainNum1 = Double.Parse(txtResult.Text);
                isSecond = true;
                isDone = false;
                btOK.Select();
            }
        }
        
        /// <summary>
        /// Sets the decimal in a number.
        /// </summary>
        private void setDecimal()
        {
            // Allows one dot per number. After an operator the dot replaces the display, so + . 5
            // shows .5, which parses as 0.5.
            if (isDecimal == false)
            {
                setText(".");
                isDecimal = true;
            }
            btOK.Select(); 
        }

        /// <summary>
        /// Btn key down call fillter key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Btn_KeyDown( Object sender, KeyEventArgs e ) {
            // Forwards the raw key value so keyboard input reuses the keypad mapping.
            filterKeys(e.KeyValue);
        }

        /// <summary>
        /// Filters key pressed in the store and when match is found calls buttons method.
        /// <param name="keyCode">the Key Code of the keypresed</param>
        /// </summary> 
        public void filterKeys(int keyCode) {

            // Values match System.Windows.Forms.Keys: 96 to 105 are NumPad0 to NumPad9, 106
            // Multiply, 107 Add, 109 Subtract, 110 Decimal, 111 Divide, 67 the C letter key, and
            // 108, the separator key, does nothing.
            switch (keyCode) {
                case 96: // 0 on keypad
                    setText("0");
                    break;
                case 97: // 1 on keypad
                    setText("1");
                    break;
                case 98: // 2
                    setText("2");
                    break;
                case 99: // 3
                    setText("3");
                    break;
                case 100: // 4
                    setText("4");
                    break;
                case 101: // 5
                    setText("5");
                    break;
                case 102: // 6
                    setText("6");
                    break;
                case 103: // 7
                    setText("7");
                    break;
                case 104: // 8
                    setText("8");
                    break;
                case 105: // 9
                    setText("9");
                    break;
                case 67: // clear
                    setText("clear");
                    break;
                case 107: // + (addition)
                    setOperator(1);
                    break;
                case 109: // - (subtraction)
                    setOperator(2);
                    break;
                case 106: // * (multiplication)
                    setOperator(3);
                    break;
                case 111: // / (division)
                    setOperator(4);
                    break;
                case 110: // . (decimal)
                    setDecimal();
                    break;
                case 108:
                    break;
            }
        }

        ////////////////////////////////////////////////////////////////
        /// <summary>
        /// All of these methods are the click events of the buttons that when clicked
        /// preform the code in rhere.  Each bttons number, state, operator are communicated
        /// to the methods outside of these such as setText, setOperator with the
        /// clarification of what was was entered or click passed in through the parameter textset
        /// of the functions. 
        /// </summary>
        /// 
        private void bt_2_Click(object sender, EventArgs e)
        {
            setText("2");
        }

        private void bt_Minus_Click(object sender, EventArgs e)
        {
            setOperator(2);
        }

        private void bt_Multiply_Click(object sender, EventArgs e)
        {
            setOperator(3);
        }

        private void bt_Devide_Click(object sender, EventArgs e)
        {
            setOperator(4);
        }

        private void bt_DecimalDot_Click(object sender, EventArgs e)
        {
            setDecimal();
        }

        private void bt_3_Click(object sender, EventArgs e)
        {
            setText("3");
        }

        private void bt_4_Click(object sender, EventArgs e)
        {
            setText("4");
        }

        private void bt_5_Click(object sender, EventArgs e)
        {
            setText("5");
        }

        private void bt_6_Click(object sender, EventArgs e)
        {
            setText("6");
        }

        private void bt_7_Click(object sender, EventArgs e)
        {
            setText("7");
        }

        private void bt_8_Click(object sender, EventArgs e)
        {
            setText("8");
        }

        private void bt_9_Click(object sender, EventArgs e)
        {
            setText("9");
        }

        private void bt_0_Click(object sender, EventArgs e)
        {
            setText("0");
        }
        ////////////////////////////////////////////////////////////////

		private void DlgCashCalculator_Load(object sender, EventArgs e)	{
			// The title becomes the form Name, DlgCashCalculator.
			Text = Name;
			btOK.Focus();
		}

		private void bt_Equal_KeyDown(object sender, KeyEventArgs e)	{
		}

		private void btOK_Click(object sender, EventArgs e)	{
			// Any pending operation is finished first, so 12 + 3 then OK returns 15.
			doEquals();
			try	{
				_dRetVal	= Convert.ToDecimal( txtResult.Text );
			} catch	{			
				_dRetVal = 0;
			}
			// Setting DialogResult closes a dialog shown with ShowDialog.
			DialogResult	= DialogResult.OK;
		}

		private void btOK_KeyDown(object sender, KeyEventArgs e) {
            // Since setText keeps focus on OK, this is the main keyboard entry point. Top-row
            // digits 48 to 57 and keypad digits 96 to 105 map by offset, e.g. keypad 7 gives 103 -
            // 96 = 7. 189 and 187 are the main-keyboard minus and equals keys.
            int   keyCode = e.KeyValue;
            if ((keyCode >= 48) && (keyCode <= 57)) {
                setText((keyCode-48).ToString());
                return;
                }

            if ((keyCode >= 96) && (keyCode <=105)) {
                setText((keyCode-96).ToString());
                return;
                }
            if ( keyCode == 106 ) {                           // Multiply
                bt_Multiply_Click( this, new EventArgs() );
                return;
                }
            if ( keyCode == 107 ) {                           // +
                bt_Plus_Click( this, new EventArgs() );
                return;
                }
            if ((keyCode == 109) || (keyCode ==189) ) {       // -
                bt_Minus_Click( this, new EventArgs() );
                return;
                }
            if (keyCode == 111) {                             // /
                bt_Devide_Click( this, new EventArgs() );
                return;
                }
            if ( keyCode == 187 ) {                           // =
                bt_Equal_Click(this, new EventArgs());
                return;
                }
            // Escape clears the display, and Return commits it exactly as clicking OK does.
            if (e.KeyCode == Keys.Escape)  {
                setText("clear");
                return;
                }
            if (e.KeyCode == Keys.Return)  {
                btOK_Click(this, new EventArgs());
                return;
                }
            if ( keyCode == 110 ) {                           // point
                setDecimal();
                return;
                }
            }

        /// <summary>
        /// The designer sets DialogResult.Cancel on this button, so clicking it closes a modal
        /// dialog even though this body is empty.
        /// </summary>
        private void btCancel_Click( object sender, EventArgs e ) {
        }

        private void ct_Clean_Click(object sender, EventArgs e) {
            // The C key uses the same sentinel clear as the keyboard C and Escape keys.
            setText("clear");
        }
        //Cafe casher buttons
        private void bt200NIS_Click( object sender, EventArgs e ) {
            // The amount comes from the button's Text (200, 100, 50 and so on), so editing that
            // label changes the value added. Non-numeric text throws.
            btNIS_Click(Convert.ToInt32(((Button)sender).Text));
        }

        private void bt100NIS_Click( object sender, EventArgs e ) {
            btNIS_Click( Convert.ToInt32( ((Button)sender).Text ) );
        }

        private void bt50NIS_Click( object sender, EventArgs e ) {
            btNIS_Click( Convert.ToInt32( ((Button)sender).Text ) );
        }

        private void bt20NIS_Click( object sender, EventArgs e ) {
            btNIS_Click( Convert.ToInt32( ((Button)sender).Text ) );
        }

        private void bt10NIS_Click( object sender, EventArgs e ) {
            btNIS_Click( Convert.ToInt32( ((Button)sender).Text ) );
        }

        private void bt5NIS_Click( object sender, EventArgs e ) {
            btNIS_Click( Convert.ToInt32( ((Button)sender).Text ) );
        }

        private void bt2NIS_Click( object sender, EventArgs e ) {
            btNIS_Click( Convert.ToInt32( ((Button)sender).Text ) );
        }

        private void bt1NIS_Click( object sender, EventArgs e ) {
            btNIS_Click( Convert.ToInt32( ((Button)sender).Text ) );
        }

        private void btNIS_Click(int iAmount)
        {
            // The first amount press, or one right after an operator, replaces the display; later
            // presses add. For example, 100, 50, 20 gives 170, and 12 + 50 enters 50 as the second
            // operand.
            if (!bNIS_Dominate || isSecond) {
                txtResult.Text = iAmount.ToString();
                isSecond = false;

            }
            else {
                // Summed as decimal, so a display such as 12.5 plus 5 gives 17.5.
                txtResult.Text = (Convert.ToDecimal(txtResult.Text) + Convert.ToDecimal(iAmount)).ToString();
            }
            // Marks amount mode, so the next typed digit clears the total instead of appending to
            // it.
            bNIS_Dominate = true;
        }

        private void btOK2_KeyDown(object sender, KeyEventArgs e) {
            // The second OK button shares all keyboard handling with the first.
            btOK_KeyDown(sender, e);
        }

        private void btOK2_Click(object sender, EventArgs e) {
            // The second OK button behaves exactly as the first, including finishing a pending
            // operation.
            btOK_Click(sender, e);
        }
    }
}
