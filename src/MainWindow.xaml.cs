/*
 * Console window that drives a projector board through one shared Ddp343x object, which is built
 * on I2C, SPI and GPIO bridge objects. Most handlers follow the same pattern: open device 0 on the
 * bus they need, make one or more Ddp343x calls, copy the Ddp343x log into the rich text box, and
 * close the bus again. Device controls stay disabled until a machine type is chosen. The Projector
 * On handler is the main start-up path: it powers the board, waits for readiness, then reads
 * versions, PAD type, LED state, current, temperature, light and flip into the UI. The PAD type
 * and light sensor type found there are kept in fields and reused by the temperature and light
 * buttons. Setting radio states from code raises their Checked handlers, so several reads also
 * write values back to the device.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CypressLibrary;
using Ddp343xLibrary;
using System.Threading;

namespace DDP343xLEDConsole
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>    
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The three bus objects are created in Window_Loaded and handed to mDdp343x, so a Ddp343x
        /// call works only while the matching bus object here is open. Every Open call in this
        /// window uses index 0.
        /// </summary>
        CypressI2c mCypressI2c;
        CypressSpi mCypressSpi;
        CypressGpio mCypressGpio;
        /// <summary>
        /// Holds a log that handlers reset with ClearLog before a transaction and copy out with
        /// GetLog afterwards, so the log box receives only the entries of the latest operation.
        /// </summary>
        Ddp343x mDdp343x;
        /// <summary>
        /// Set only by GetPad300xChipId. Until Projector On has run it stays CANT_DETECT_PAD_TYPE,
        /// which gives the DI factor in the temperature math its non-PAD3000 value of 11.7186.
        /// </summary>
        private PAD_Type mPADType = PAD_Type.CANT_DETECT_PAD_TYPE;
        /// <summary>
        /// Backing field; assign through mLightSensor_Type so the label follows the value.
        /// </summary>
        private LightSensor_Type _mLightSensor_Type = LightSensor_Type.NONE;
        /// <summary>
        /// Set from the sensor type reported by GetLight during Projector On, then cast to int and
        /// passed back into GetLight by the Get Light button. The setter writes a label, so it has
        /// to be assigned on the UI thread. Enum.GetName returns null for a value outside the enum,
        /// which leaves the label without text.
        /// </summary>
        public LightSensor_Type mLightSensor_Type
        {
            get { return _mLightSensor_Type;  }
            set
            {
                _mLightSensor_Type = value;
                LabelLightSensorType.Content = Enum.GetName(typeof(LightSensor_Type), _mLightSensor_Type);
            }
        }

        /// <summary>
        /// Result of the chip ID read: 0xd3 maps to PAD3000, 0xe3 to PAD3005, and any other byte to
        /// CANT_DETECT_PAD_TYPE.
        /// </summary>
        private enum PAD_Type
        {
            PAD3000 = 0,
            PAD3005,
            CANT_DETECT_PAD_TYPE,
        }
        /// <summary>
        /// The numeric values matter. The property is cast to int when handed to GetLight, and the
        /// int read back from GetLight is cast to this enum, so 0, 1 and 2 have to keep this order.
        /// </summary>
        public enum LightSensor_Type
        {
            TSL25715 = 0,
            TSL2561,
            NONE,
        }
        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Creates the bus objects but opens none of them. UIStatus(false) greys out the device
        /// controls until TypeOfMachine_SelectionChanged enables them. ComboBoxLedEnable is never
        /// re-enabled here; its selection is set by code from LED state read back from the board.
        /// Setting RadioProjectorOn to false raises Unchecked, not Checked, so the power-on handler
        /// does not run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mCypressI2c = new CypressI2c();
            // mCypressSpi is only passed to the Ddp343x constructor; this window never opens or
            // closes it.
            mCypressSpi = new CypressSpi();
            mCypressGpio = new CypressGpio();
            mDdp343x = new Ddp343x(mCypressI2c, mCypressSpi, mCypressGpio);
            UIStatus(false);
            ComboBoxLedEnable.IsEnabled = false;
            RadioProjectorOn.IsChecked = false;
        }

        /// <summary>
        /// base.OnClosed runs first. GPIO is then opened just long enough to send power off, and
        /// none of the return codes are checked. Application.Current.Shutdown ends the application
        /// once the window has closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            mCypressGpio.Open(0);
            mDdp343x.SetProjectorOnOff(false);
            mCypressGpio.Close();
            // 關閉應用程式
            Application.Current.Shutdown();
        }
        #region LOG
        /// <summary>
        /// Appends the entry followed by a carriage return and scrolls to the end so the newest
        /// entry stays visible.
        /// </summary>
        private void ShowLog(string log)
        {
            RichTextBoxLog.AppendText(log + "\r");
            RichTextBoxLog.ScrollToEnd();
        }
        /// <summary>
        /// Clears the log box by selecting all of its content and replacing it with a single
        /// newline.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RichTextBoxLog.SelectAll();
            RichTextBoxLog.Selection.Text = "\n";
        }
        /// <summary>
        /// Failures arrive as negative codes, so the code is negated before being looked up by
        /// value in CY_RETURN_STATUS; for example, ret -3 becomes member value 3. If no member has
        /// that value, Enum.GetName returns null and the text is just "()".
        /// </summary>
        private string errorState(int ret)
        {
            return "(" +Enum.GetName(typeof(CypressLibrary.Cypress.CY_RETURN_STATUS), -ret) + ")";
        }
        #endregion
        #region LED On/Off

        /// <summary>
        /// Only reads the LED flags back and updates ComboBoxLedEnable; nothing is written to the
        /// board.
        /// </summary>
        private void ButtonGetLedOnOff_Click(object sender, RoutedEventArgs e)
        {
            
            showLedOnOffStatus();
        }

        /// <summary>
        /// Index 0 of ComboBoxLedEnable means off and any other index means on, and the same flag
        /// goes to all three colour channels. On a failed write the log is still shown and I2C is
        /// closed before returning; the other handlers follow the same pattern.
        /// </summary>
        private void ButtonSetLedOnOff_Click(object sender, RoutedEventArgs e)
        {
            mDdp343x.ClearLog();
            // The bus is open only for this single write and is closed again on every exit path
            // past this point.
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            bool on;
            if (ComboBoxLedEnable.SelectedIndex == 0)
                on = false;
            else
                on = true;
            ret = mDdp343x.SetLedOnOff(on, on, on);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetLedOnOff FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }

        /// <summary>
        /// Uses the same selection rule as the Set button, but the value goes to FlashLedOnOff
        /// after a Yes/No prompt that calls it the default setting. Answering No returns before the
        /// bus is opened.
        /// </summary>
        private void ButtonApplyLedOnOff_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure to update LED ON/OFF default setting?", "LED ON/OFF Default Setting", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            bool on;
            if (ComboBoxLedEnable.SelectedIndex == 0)
                on = false;
            else
                on = true;
            ret = mDdp343x.FlashLedOnOff(on);
            if (ret < 0)
            {
                MessageBox.Show("I2C FlashLedOnOff FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }
        #endregion
        #region LED Current

        /// <summary>
        /// The bus is opened before the text is parsed, which is why the parse failure path closes
        /// it. Convert.ToInt32 throws on empty or non-numeric text and on values outside the int
        /// range, so "12a" or "" shows the exception message and writes nothing. Any int is
        /// accepted, including negatives; no range check is made here.
        /// </summary>
        private void ButtonSetLedCurrent_Click(object sender, RoutedEventArgs e)
        {
            mDdp343x.ClearLog();
            int mCurrent;
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            try
            {
                mCurrent = Convert.ToInt32(TextBoxCurrent.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                mCypressI2c.Close();
                return;
            }
            // One value is written to red, green and blue alike.
            ret = mDdp343x.SetLedCurrent(mCurrent, mCurrent, mCurrent);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetLedCurrent FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }

        /// <summary>
        /// Reads all three channel currents in one I2C session but shows only one of them in the
        /// text box.
        /// </summary>
        private void ButtonGetLedCurrent_Click(object sender, RoutedEventArgs e)
        {
            mDdp343x.ClearLog();
            int mRed, mGreen, mBlue, mCurrent;
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.GetLedCurrent(out mRed, out mGreen, out mBlue);
            if (ret < 0)
            {
                MessageBox.Show("I2C GetLedCurrent FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            // The textbox shows blue, or green for machine index 0, matching the channel used in
            // the temperature math.
            mCurrent = mBlue;
            if (TypeOfMachine.SelectedIndex == 0) {
                mCurrent = mGreen;
            }
            TextBoxCurrent.Text = mCurrent.ToString();
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }

        /// <summary>
        /// Asks for confirmation first, then does the same parse and one-value-for-three-channels
        /// write as ButtonSetLedCurrent_Click, sent through FlashLedCurrent instead.
        /// </summary>
        private void ButtonFlashLedCurrent_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure to update LED current default setting?", "LED Current Default Setting", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            mDdp343x.ClearLog();
            int mCurrent;
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            try
            {
                mCurrent = Convert.ToInt32(TextBoxCurrent.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                mCypressI2c.Close();
                return;
            }
            ret = mDdp343x.FlashLedCurrent(mCurrent, mCurrent, mCurrent);
            if (ret < 0)
            {
                MessageBox.Show("I2C FlashLedCurrent FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }


        #endregion

        #region Temperature
        /// <summary>
        /// Computes LED temperatures from the board temperature plus a rise that depends on LED
        /// current, shown in the 365, 385 and 405 nm boxes. Machine indexes 0 and 1 use the linear
        /// Tcondition formulas scaled by DI; indexes 2 and 3 use the cubic MapVol curves on mBlue.
        /// Both paths add the rise only when the green or blue LED flag is on.
        /// </summary>
        private void ButtonGetTemperature_Click(object sender, RoutedEventArgs e)
        {

            mDdp343x.ClearLog();
            int Tcondition385, Tcondition405;
            int Temp, mRed, mGreen, mBlue, mCurrent;
            // PAD3000 gets exactly half the DI of every other PAD type, including an undetected
            // one, so the Tcondition rise doubles when the PAD type is PAD3005 or unknown.
            double DI = (PAD_Type.PAD3000 == mPADType) ? 5.8593 : 11.7186;
            // The Tcondition path uses Scale_Factor and DI. The MapVol path uses b_DI for the
            // MapVol385 and MapVol380 curves and b2_DI for the MapVol415, MapVol405 and MapVol365
            // curves.
            double b_DI = 0.0048828;
            double b2_DI = 0.0068359;
            double Scale_Factor = 4.0;
            double MapVol385, MapVol380, MapVol405, MapVol365, MapVol415;
            double k385 = 1.6;
            double k405 = 0.88;
            double k365 = 1.2;
            double k415 = 0.7;
            Console.WriteLine("DI = {0}", DI);
            // Current, temperature and LED flags are read in one I2C session. If any read fails,
            // the session is closed and no temperature box is changed, because the boxes are
            // filled only after all three reads.
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.GetLedCurrent(out mRed, out mGreen, out mBlue);
            if (ret < 0)
            {
                MessageBox.Show("I2C GetLedCurrent FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            // The current used for the Tcondition values is the blue channel, except on machine
            // index 0 ("Type 1"), where it is green. The MapVol/T curves always use mBlue directly,
            // whatever the machine.
            mCurrent = mBlue;
            if (TypeOfMachine.SelectedIndex == 0) {
                mCurrent = mGreen;
            }
            // b_DI * (mBlue + 1) maps a current code onto roughly 0..5, since 0.0048828 * 1024 ≈
            // 5.0. At that point MapVol385 ≈ -0.1625 - 1.5525 + 4.4425 + 6.3739 = 9.1014.
            MapVol385 = -0.0013 * Math.Pow(b_DI * (mBlue + 1), 3) - 0.0621 * Math.Pow(b_DI * (mBlue + 1), 2) + 0.8885 * Math.Pow(b_DI * (mBlue + 1), 1) + 6.3739;
            // At x ≈ 5.0 this curve gives 3.7625 - 8.12 + 7.833 + 6.1046 = 9.5801, the value T405
            // uses below.
            MapVol380 = 0.0301 * Math.Pow(b_DI * (mBlue + 1), 3) - 0.3248 * Math.Pow(b_DI * (mBlue + 1), 2) + 1.5666 * Math.Pow(b_DI * (mBlue + 1), 1) + 6.1046;
            // b2_DI * 1024 ≈ 7.0, so these three curves are evaluated over roughly 0..7. At mBlue
            // 1023, MapVol405 ≈ 0.2744 - 1.3034 + 3.3586 + 6.3657 = 8.6953.
            MapVol415 = -0.0005 * Math.Pow(b2_DI * (mBlue + 1), 3) + 0.0016 * Math.Pow(b2_DI * (mBlue + 1), 2) + 0.3006 * Math.Pow(b2_DI * (mBlue + 1), 1) + 6.8986;
            MapVol405 = 0.0008 * Math.Pow(b2_DI * (mBlue + 1), 3) - 0.0266 * Math.Pow(b2_DI * (mBlue + 1), 2) + 0.4798 * Math.Pow(b2_DI * (mBlue + 1), 1) + 6.3657;
            MapVol365 = 0.0004 * Math.Pow(b2_DI * (mBlue + 1), 3) - 0.0292 * Math.Pow(b2_DI * (mBlue + 1), 2) + 0.5726 * Math.Pow(b2_DI * (mBlue + 1), 1) + 6.3336;
            Console.WriteLine("Vol_385 is {0}\nVol 405 is {1}", MapVol385, MapVol380);
            double test = -6 * Math.Pow(3.2, 2) + 6 * Math.Pow(3.2, 2);
            Console.WriteLine("Test Double : {0}", test);
            // Get Temperature
            ret = mDdp343x.GetTemperature(out Temp);
            if (ret < 0)
            {
                MessageBox.Show("I2C GetTemperature FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            Console.WriteLine("Read Temp is {0}", Temp);
            bool ledOn_Red, ledOn_Green, ledOn_Blue;
            ret = mDdp343x.GetLedOnOff(out ledOn_Red, out ledOn_Green, out ledOn_Blue);
            if (ret < 0)
            {
                MessageBox.Show("I2C GetLedOnOff FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            // Only the green and blue flags count. With both off, every rise term below is zero
            // and the boxes show Temp/10 alone.
            bool mIsLedOn = ledOn_Green | ledOn_Blue;
            // Because / binds tighter than +, only the rise is divided by 100 before Temp is
            // added, and the cast truncates the sum. Tcondition385 scales by k405 and
            // Tcondition405 by k385. Example on PAD3000 with mCurrent 500 and Temp 300: 0.88 × 4 ×
            // 5.8593 × 500 = 10312.4, divided by 100 gives 103.12, so Tcondition385 = 403 and the
            // box shows 40.3.
            Tcondition385 = (int)(Temp + ((mIsLedOn) ? (k405 * Scale_Factor * DI * mCurrent) : 0) / 100);
            Tcondition405 = (int)(Temp + ((mIsLedOn) ? (k385 * Scale_Factor * DI * mCurrent) : 0) / 100);
            Console.WriteLine("old 385 : {0}\nold 405 : {1}", Tcondition385, Tcondition405);
            // Temp is divided by 10 here, and the LED rise is added only when an LED is on.
            // Example: mBlue 1023 gives 1.2 * 9.1014 * 5.0 ≈ 54.6 degrees added for T385.
            double T385 = Temp / 10.0 + ((mIsLedOn) ? k365 * MapVol385 * b_DI * (mBlue + 1) : 0);
            // T405 takes the MapVol380 curve with k365. At mBlue 1023 its rise is 1.2 × 9.5801 ×
            // 5.0 ≈ 57.5.
            double T405 = Temp / 10.0 + ((mIsLedOn) ? k365 * MapVol380 * b_DI * (mBlue + 1) : 0);
            // The +1 means a zero current still adds a little: at mBlue 0 the T415 rise is 0.7 ×
            // 6.3657 × 0.0068359 ≈ 0.030. At mBlue 1023 it is 0.7 × 8.6953 × 7.0 ≈ 42.6.
            double T415 = Temp / 10.0 + ((mIsLedOn) ? k415 * MapVol405 * b2_DI * (mBlue + 1) : 0);
            // Variable names and curves do not line up one to one. T365 is built from MapVol365
            // and T380 from MapVol415, and the index 3 branch below decides which box each one
            // lands in.
            double T365 = Temp / 10.0 + ((mIsLedOn) ? k415 * MapVol365 * b2_DI * (mBlue + 1) : 0);
            double T380 = Temp / 10.0 + ((mIsLedOn) ? k415 * MapVol415 * b2_DI * (mBlue + 1) : 0);
            // The boxes are first filled from Tcondition for every machine type and then
            // overwritten for indexes 2 and 3. Indexes 0, 1 and any other index keep these values,
            // with the 365 box copying the 385 text.
            TextBox405nmTemperature.Text = Math.Round(Tcondition405 / 10.0, 2).ToString();
            TextBox385nmTemperature.Text = Math.Round(Tcondition385 / 10.0, 2).ToString();
            TextBox365nmTemperature.Text = TextBox385nmTemperature.Text;

            // Index 2 shows T385 in both the 385 and 365 boxes and T405 in the 405 box.
            if (TypeOfMachine.SelectedIndex == 2)
            {
                Console.WriteLine("In NVR2 Region\n");
                TextBox385nmTemperature.Text = Math.Round(T385, 2).ToString();
                TextBox365nmTemperature.Text = TextBox385nmTemperature.Text;
                TextBox405nmTemperature.Text = Math.Round(T405, 2).ToString();
            }
            else if (TypeOfMachine.SelectedIndex == 3)
            {
                // Index 3 puts the MapVol415 curve in the 365 box, MapVol405 in the 385 box and
                // MapVol365 in the 405 box. The power-on handler names its variables differently
                // but fills the boxes from these same curves.
                Console.WriteLine("In NVR2+ Region\n");
                TextBox365nmTemperature.Text = Math.Round(T380, 2).ToString();
                TextBox385nmTemperature.Text = Math.Round(T415, 2).ToString();
                TextBox405nmTemperature.Text = Math.Round(T365, 2).ToString();
            }

            Console.WriteLine("T385 is {0}\nT405 is {1}", TextBox385nmTemperature.Text, TextBox405nmTemperature.Text);

            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }
        #endregion
        /// <summary>
        /// Get Chip ID
        /// </summary>
        /// <param name="openI2c"></param>
        private void GetPad300xChipId(bool openI2c = true)
        {
            // The type is reset and shown as undetected before the read, so a failed read leaves
            // CANT_DETECT_PAD_TYPE and the temperature math uses the larger DI. With openI2c
            // false, the caller must already have I2C open and closes it afterwards, as the
            // power-on handler does.
            byte chipID = 0;
            mPADType = PAD_Type.CANT_DETECT_PAD_TYPE;
            LabelPADType.Content = "PADType : " + Enum.GetName(typeof(PAD_Type), mPADType);
            mDdp343x.ClearLog();
            int ret = 0;
            if (openI2c)
            {
                ret = mCypressI2c.Open(0);
                if (ret < 0)
                {
                    MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                    return;
                }
            }
            ret = mDdp343x.GetPADId(out chipID);
            if (ret < 0)
            {
                MessageBox.Show("I2C GetPad300xChipId FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                return;
            }
            // Only these two IDs are recognised; any other byte, including 0, yields
            // CANT_DETECT_PAD_TYPE.
            if (chipID == 0xd3)
                mPADType = PAD_Type.PAD3000;
            else if (chipID == 0xe3)
                mPADType = PAD_Type.PAD3005;
            else
                mPADType = PAD_Type.CANT_DETECT_PAD_TYPE;
            LabelPADType.Content = "PADType : " + Enum.GetName(typeof(PAD_Type), mPADType);
            ShowLog(mDdp343x.GetLog());


            if (openI2c)
            {
                ret = mCypressI2c.Close();
                if (ret < 0)
                {
                    MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                    return;
                }
            }
        }

        #region Projector
        /// <summary>
        /// Flip radios write their value as soon as they become checked, whether by the user or by
        /// the power-on handler restoring the flip it read; in the latter case the device gets back
        /// the value it reported. WPF raises Checked only when a radio changes from unchecked, so
        /// re-checking a checked radio writes nothing.
        /// </summary>
        private void RadioProjectorFlipNo_Checked(object sender, RoutedEventArgs e)
        {
            byte flip = 0x00;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetProjectorFlip(flip);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetProjectorFlip FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }

        private void RadioProjectorFlipH_Checked(object sender, RoutedEventArgs e)
        {
            // 0x02 is the horizontal bit; the HV handler combines it with 0x04.
            byte flip = 0x02;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetProjectorFlip(flip);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetProjectorFlip FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }

        private void RadioProjectorFlipV_Checked(object sender, RoutedEventArgs e)
        {
            // 0x04 alone is the vertical setting.
            byte flip = 0x04;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetProjectorFlip(flip);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetProjectorFlip FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }

        private void RadioProjectorFlipHV_Checked(object sender, RoutedEventArgs e)
        {
            // 0x06 is 0x02 | 0x04. ButtonFlashFlip_Click and the power-on switch use the same four
            // values.
            byte flip = 0x06;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetProjectorFlip(flip);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetProjectorFlip FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }
        #endregion
        #region Pattern Select
        /// <summary>
        /// The Ext radio writes input source 0 and sends no test pattern, then refreshes the LED
        /// display through showLedOnOffStatus, which opens its own I2C session after this one is
        /// closed.
        /// </summary>
        private void RadioPatternExt_Checked(object sender, RoutedEventArgs e)
        {
            byte inSrc = 0;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetInputSource(inSrc);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetInputSource FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
            showLedOnOffStatus();
        }

        /// <summary>
        /// Input source 1 is written first and the pattern number second; if the source write
        /// fails, no pattern is sent. Ramp uses pattern 1.
        /// </summary>
        private void RadioPatternRamp_Checked(object sender, RoutedEventArgs e)
        {
            byte inSrc = 1;
            byte patternSel = 1;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetInputSource(inSrc);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetInputSource FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ret = mDdp343x.SetTestPatterns(patternSel);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetTestPatterns FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
            showLedOnOffStatus();
        }

        private void RadioPatternChecker_Checked(object sender, RoutedEventArgs e)
        {
            byte inSrc = 1;
            // Same sequence as the Ramp handler, with pattern number 7.
            byte patternSel = 7;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetInputSource(inSrc);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetInputSource FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ret = mDdp343x.SetTestPatterns(patternSel);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetTestPatterns FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
            showLedOnOffStatus();
        }

        #endregion
        #region Light
        /// <summary>
        /// Passes the stored sensor type as its int value, so before Projector On has detected a
        /// sensor it sends NONE, which is 2. The reading is shown as a plain integer.
        /// </summary>
        private void ButtonGetLight_Click(object sender, RoutedEventArgs e)
        {
            mDdp343x.ClearLog();
            int ambientLight;
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.GetLight(out ambientLight, (int)mLightSensor_Type);
            if (ret < 0)
            {
                MessageBox.Show("I2C GetLight FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            TextBoxLight.Text = ambientLight.ToString();
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }

        #endregion
        #region Projector ON/OFF & Check Status
        /// <summary>
        /// Power-on sequence, run entirely on the UI thread, so the window does not respond during
        /// its sleeps (up to about 1.5 s plus bus time). First GPIO powers on and waits for
        /// readiness, and GPIO then reads the three MCU version bits. I2C then reads the PAD ID,
        /// firmware text and LED flags, machine indexes 2 and 3 add a GPIO LED read, and I2C
        /// finally reads current, temperature, light and flip. Any failure shows a message and
        /// stops, leaving later fields unchanged.
        /// </summary>
        private void RadioProjectorOn_Checked(object sender, RoutedEventArgs e)
        {
            bool on = true;
            bool checkHostIrq = CBHostIrq.IsChecked.Value;
            bool hostIrq = false;
            // Starts at 0xff so it cannot be mistaken for the 1 or 0 the polling loop waits for.
            byte hostIrqValue = 0xff;
            byte mcu_ver0 = 0, mcu_ver1 = 0, mcu_ver2 = 0;
            byte MCU_Ver = 0;
            mDdp343x.ClearLog();
            int ret = mCypressGpio.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("GPIO OPEN FAIL!!!\n" + errorState(ret));
                return;
            }

            // The timer starts before the power-on write, so Ready_Time includes the time
            // SetProjectorOnOff itself takes.
            System.DateTime Power_On_Time = System.DateTime.Now;
            ret = mDdp343x.SetProjectorOnOff(on);
            if (ret < 0)
            {
                MessageBox.Show("GPIO SetProjector ON FAIL!!!\n" + errorState(ret));
                mCypressGpio.Close();
                return;
            }


            string Ready_Time;
            if (checkHostIrq)
            {
                // Polls every 100 ms, at most 10 times. The line must first read 1 and later read
                // 0; a 0 before any 1 does not end the wait. Example: readings 0, 1, 1, 0 stop
                // after the fourth poll, about 400 ms in. If that fall never comes, all ten polls
                // run and the elapsed time passes 1000 ms.
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(100);
                    ret = mDdp343x.GetHostIrq(out hostIrqValue);
                    ShowLog(string.Format("HostIrq({0}ms): {1}", 100 * (i + 1), hostIrqValue.ToString()));
                    if (ret < 0)
                    {
                        MessageBox.Show("GPIO GetHostIrq FAIL!!!\n" + errorState(ret));
                        mCypressGpio.Close();
                        return;
                    }
                    if (hostIrqValue == 1)
                    {
                        hostIrq = true;
                    }
                    if (hostIrq && hostIrqValue == 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Without IRQ detection, a fixed 600 ms delay is used instead of polling.
                Thread.Sleep(600);
            }

            Ready_Time = (System.DateTime.Now - Power_On_Time).TotalMilliseconds.ToString();
            ShowLog("Ready time: " + Ready_Time + " ms(" + (checkHostIrq ? "detect hostIrq" : "delay 600ms") + ")");

            // Anything over 1000 ms, which a full ten-poll wait without the 1-then-0 pattern
            // reaches, only raises a message; the sequence continues.
            if (double.Parse(Ready_Time) > 1000)
            {
                MessageBox.Show("Detect HostIrq timeout! Error.");
            }
            // GPIO is closed and opened again between the readiness wait and the version reads.
            // Each version read below closes GPIO if it fails.
            ret = mCypressGpio.Close();
            if (ret < 0)
            {
                MessageBox.Show("GPIO CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mCypressGpio.Open(0);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO OPEN FAIL!!!\n" + errorState(ret));
                    return;
                }
            ret = mDdp343x.GetMCUVerBit0(out mcu_ver0);
            if (ret < 0)
            {
                MessageBox.Show("GPIO GetMCUVerBit0 FAIL!!!\n" + errorState(ret));
                mCypressGpio.Close();
                return;
            }
            ret = mDdp343x.GetMCUVerBit2(out mcu_ver2);
            if (ret < 0)
            {
                MessageBox.Show("GPIO GetMCUVerBit2 FAIL!!!\n" + errorState(ret));
                mCypressGpio.Close();
                return;
            }
            ret = mDdp343x.GetMCUVerBit1(out mcu_ver1);
            if (ret < 0)
            {
                MessageBox.Show("GPIO GetMCUVerBit1 FAIL!!!\n" + errorState(ret));
                mCypressGpio.Close();
                return;
            }
            ret = mCypressGpio.Close();
            if (ret < 0)
            {
                MessageBox.Show("GPIO CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
            // Each GPIO read is treated as one bit, placed as bit 2, bit 1 and bit 0. Example:
            // reads of 1, 0 and 1 give 0b101 = 5. A read other than 0 or 1 would overlap the
            // neighbouring bits.
            MCU_Ver = (byte)((mcu_ver2 << 2) | (mcu_ver1 << 1) | mcu_ver0);
            TextBoxMCUVer.Text = MCU_Ver.ToString();
            // GetPad300xChipId is called with false so it uses this I2C session. The same session
            // then serves GetFBVer and GetLedOnOff, and it is closed before any GPIO access.
            ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            GetPad300xChipId(false);
            string fbAbout;
            ret = mDdp343x.GetFBVer(out fbAbout);
            if (ret < 0)
            {
                MessageBox.Show("Get FBver Communication FAIL!!!\n" + errorState(ret));
                mCypressI2c.Close();
                return;
            }
            FbTextBox.Text = fbAbout;

            bool ledOn_Red, ledOn_Green, ledOn_Blue, isLedOn;
            ret = mDdp343x.GetLedOnOff(out ledOn_Red, out ledOn_Green, out ledOn_Blue);
            if (ret < 0)
            {
                MessageBox.Show("GetLedOnOff Communication FAIL!!!\n" + errorState(ret));
                mCypressI2c.Close();
                return;
            }

            // Red is ignored here, as in the temperature button; isLedOn also gates the
            // temperature rise further down.
            isLedOn = ledOn_Blue | ledOn_Green;
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C Close Fail");
                return;
            }
            // Checking these radios raises their Checked handlers, which write LED on or off back
            // over I2C and then call showLedOnOffStatus. The I2C session above is already closed,
            // so those handlers open their own.
            if (ledOn_Green | ledOn_Blue)
            {
                ComboBoxLedEnable.SelectedIndex = 1;
                I2C_LED_Enable.IsChecked = true;
            }
            else
            {
                ComboBoxLedEnable.SelectedIndex = 0;
                I2C_LED_Disable.IsChecked = true;
            }
            // Machine indexes 2 and 3 also read a GPIO LED line. A value of 1 checks
            // GPIO_LED_Enable; anything else sets the combo to off and checks GPIO_LED_Disable,
            // again raising the matching handler. The combo ends on 1 only when both the I2C flags
            // and the GPIO line report on.
            if ((TypeOfMachine.SelectedIndex == 2) || (TypeOfMachine.SelectedIndex == 3))
            {
                ret = mCypressGpio.Open(0);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO OPEN Fail");
                    return;
                }
                byte Green_GPIO = 0;
                ret = mDdp343x.GetGpioLedOnOff(out Green_GPIO);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO GetLedOnOff FAIL!!!\n" + errorState(ret));
                    mCypressGpio.Close();
                    return;
                }
                ret = mCypressGpio.Close();
                if (ret < 0)
                {
                    MessageBox.Show("GPIO CLOSE Fail");
                    return;
                }
                if (Green_GPIO.Equals(0x01))
                {
                    GPIO_LED_Enable.IsChecked = true;
                    if (isLedOn)
                    {
                        ComboBoxLedEnable.SelectedIndex = 1;
                    }
                }
                else
                {
                    ComboBoxLedEnable.SelectedIndex = 0;
                    GPIO_LED_Disable.IsChecked = true;
                }
            }
            // A new I2C session for the remaining reads. It stays open through current,
            // temperature, light and flip and is closed once, after the flip read.
            ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN Fail");
                return;
            }
            int mRed, mGreen, mBlue, mCurrent;
            ret = mDdp343x.GetLedCurrent(out mRed, out mGreen, out mBlue);
            if (ret < 0)
            {
                MessageBox.Show("GetLedCurrent FAIL!!!\n" + errorState(ret));
                mCypressI2c.Close();
                return;
            }
            // Same channel choice as the Get Current button; the curves below still use mBlue.
            mCurrent = mBlue;
            if (TypeOfMachine.SelectedIndex == 0) {
                mCurrent = mGreen;
            }
            TextBoxCurrent.Text = mCurrent.ToString();
            Console.WriteLine("Blue : {0}, Green : {1}, Mix : {2}", mBlue, mGreen, mCurrent);
            // Half-second pause on the UI thread before the temperature read.
            Thread.Sleep(500);
            // These constants and formulas repeat ButtonGetTemperature_Click, so a change to the
            // temperature math has to be made in both places to keep the two displays consistent.
            // DI uses the mPADType just set by GetPad300xChipId.
            double DI = (PAD_Type.PAD3000 == mPADType) ? 5.8593 : 11.7186;
            double b_DI = 0.0048828;
            double b2_DI = 0.0068359;
            double Scale_Factor = 4.0;
            double k385 = 1.6;
            double k405 = 0.88;
            double k365 = 1.2;
            double k415 = 0.7;
            Console.WriteLine("DI={0}", DI);
            int Temp;
            ret = mDdp343x.GetTemperature(out Temp);
            if (ret < 0)
            {
                MessageBox.Show("GetTemperature FAIL!!!\n" + errorState(ret));
                mCypressI2c.Close();
                return;
            }
            // Same arithmetic as the temperature button: only the rise is divided by 100, and the
            // sum is truncated to int.
            int Tcondition385 = (int)(Temp + ((isLedOn) ? (k405 * Scale_Factor * DI * mCurrent) : 0) / 100);
            int Tcondition405 = (int)(Temp + ((isLedOn) ? (k385 * Scale_Factor * DI * mCurrent) : 0) / 100);
            double MapVol385 = -0.0013 * Math.Pow(b_DI * (mBlue + 1), 3) - 0.0621 * Math.Pow(b_DI * (mBlue + 1), 2) + 0.8885 * Math.Pow(b_DI * (mBlue + 1), 1) + 6.3739;
            double MapVol380 = 0.0301 * Math.Pow(b_DI * (mBlue + 1), 3) - 0.3248 * Math.Pow(b_DI * (mBlue + 1), 2) + 1.5666 * Math.Pow(b_DI * (mBlue + 1), 1) + 6.1046;
            double MapVol365 = 0.0004 * Math.Pow(b2_DI * (mBlue + 1), 3) - 0.0292 * Math.Pow(b2_DI * (mBlue + 1), 2) + 0.5726 * Math.Pow(b2_DI * (mBlue + 1), 1) + 6.3336;
            double MapVol415 = -0.0005 * Math.Pow(b2_DI * (mBlue + 1), 3) + 0.0016 * Math.Pow(b2_DI * (mBlue + 1), 2) + 0.3006 * Math.Pow(b2_DI * (mBlue + 1), 1) + 6.8986;
            double MapVol405 = 0.0008 * Math.Pow(b2_DI * (mBlue + 1), 3) - 0.0266 * Math.Pow(b2_DI * (mBlue + 1), 2) + 0.4798 * Math.Pow(b2_DI * (mBlue + 1), 1) + 6.3657;
            double T385 = Temp / 10.0 + ((isLedOn) ? k365 * MapVol385 * b_DI * (mBlue + 1) : 0);
            double T405 = Temp / 10.0 + ((isLedOn) ? k365 * MapVol380 * b_DI * (mBlue + 1) : 0);
            double T365 = Temp / 10.0 + ((isLedOn) ? k415 * MapVol415 * b2_DI * (mBlue + 1) : 0);
            double T415 = Temp / 10.0 + ((isLedOn) ? k415 * MapVol405 * b2_DI * (mBlue + 1) : 0);
            double T380 = Temp / 10.0 + ((isLedOn) ? k415 * MapVol365 * b2_DI * (mBlue + 1) : 0);
            // Unlike the temperature button, the Tcondition values are used only in the else
            // branch, which covers indexes 0, 1 and any other index.
            if (TypeOfMachine.SelectedIndex == 2)
            {
                TextBox385nmTemperature.Text = Math.Round(T385, 2).ToString();
                TextBox365nmTemperature.Text = TextBox385nmTemperature.Text;
                TextBox405nmTemperature.Text = Math.Round(T405, 2).ToString();
                Console.WriteLine("In NVR2 Region");
            }
            else if (TypeOfMachine.SelectedIndex == 3)
            {
                TextBox365nmTemperature.Text = Math.Round(T365, 2).ToString();
                TextBox385nmTemperature.Text = Math.Round(T415, 2).ToString();
                TextBox405nmTemperature.Text = Math.Round(T380, 2).ToString();
            }
            else
            {
                TextBox405nmTemperature.Text = Math.Round(Tcondition405 / 10.0, 2).ToString();
                TextBox385nmTemperature.Text = Math.Round(Tcondition385 / 10.0, 2).ToString();
                TextBox365nmTemperature.Text = TextBox385nmTemperature.Text;
            }
            int ambientLight, lightSensor_Type;
            // This overload returns the detected sensor type as well as the reading. The type is
            // stored, and its label updated, before ret is checked, so it is set even when
            // GetLight fails.
            ret = mDdp343x.GetLight(out ambientLight, out lightSensor_Type);
            mLightSensor_Type = (LightSensor_Type)lightSensor_Type;
            if (ret < 0)
            {
                MessageBox.Show("GetLight FAIL!!!\n" + errorState(ret));
                mCypressI2c.Close();
                return;
            }
            TextBoxLight.Text = ambientLight.ToString();
            byte inputFlip;
            // The flip is read while I2C is open but applied to the radios only after the close.
            // Checking a radio runs its handler, which opens I2C and writes that flip to the
            // device.
            ret = mDdp343x.GetProjectorFlip(out inputFlip);
            if (ret < 0)
            {
                MessageBox.Show("GetProjectorFlip FAIL!!!\n" + errorState(ret));
                mCypressI2c.Close();
                return;
            }
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
            // Update UI
            switch (inputFlip)
            {
                // Any value other than 0x02, 0x04 or 0x06 selects No flip, which writes 0x00 to
                // the device if that radio was not already checked.
                case 0x02:
                    RadioProjectorFlipH.IsChecked = true;
                    break;
                case 0x04:
                    RadioProjectorFlipV.IsChecked = true;
                    break;
                case 0x06:
                    RadioProjectorFlipHV.IsChecked = true;
                    break;
                default:
                    RadioProjectorFlipNo.IsChecked = true;
                    break;
            }
            // Shown once every step has succeeded, even when the readiness wait exceeded 1000 ms.
            MessageBox.Show("System is ready !");
        }

        /// <summary>
        /// Power-off through GPIO only. No other controls are updated, so the readings from the
        /// last power-on stay on screen.
        /// </summary>
        private void RadioProjectorOff_Checked(object sender, RoutedEventArgs e)
        {
            bool on = false;
            mDdp343x.ClearLog();
            int ret = mCypressGpio.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("GPIO OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetProjectorOnOff(on);
            if (ret < 0)
            {
                MessageBox.Show("GPIO SetProjectorOff FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressGpio.Close();
                return;
            }
            ret = mCypressGpio.Close();
            if (ret < 0)
            {
                MessageBox.Show("GPIO Communication FAIL!!!" + errorState(ret));
                return;
            }
        }

        #endregion
        #region Settings

        /// <summary>
        /// Takes the flip from the radios, not from the device, checking H, V and HV in that order
        /// and falling back to 0x00. Nothing is written if the user answers No.
        /// </summary>
        private void ButtonFlashFlip_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure to update projector image flip default setting?", "Projector Image Flip Default Setting", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            mDdp343x.ClearLog();
            byte flip;
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            if (RadioProjectorFlipH.IsChecked == true)
                flip = 0x02;
            else if (RadioProjectorFlipV.IsChecked == true)
                flip = 0x04;
            else if (RadioProjectorFlipHV.IsChecked == true)
                flip = 0x06;
            else
                flip = 0x00;
            ret = mDdp343x.FlashFlip(flip);
            if (ret < 0)
            {
                MessageBox.Show("I2C FlashFlip FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
        }

        /// <summary>
        /// Unlike the handlers above, a failed step here only shows a message and does not return,
        /// so the later calls still run. Writes 0x01 through IDLE_SET.
        /// </summary>
        private void Idle_Mode_Click(object sender, RoutedEventArgs e)
        {
            int ret = mCypressI2c.Open(0);
            if(ret < 0)
            {
                MessageBox.Show("I2C Open Fail\n");
            }
            ret = mDdp343x.IDLE_SET(0x01);
            if (ret < 0)
            {
                MessageBox.Show("Idle_Mode_Click_Fail\n");
            }
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C Close Fail\n");
            }
        }

        /// <summary>
        /// Same three steps as Idle_Mode_Click, writing 0x00.
        /// </summary>
        private void Disable_Idle_Click(object sender, RoutedEventArgs e)
        {
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C Open Fail\n");
            }
            ret = mDdp343x.IDLE_SET(0x00);
            if (ret < 0)
            {
                MessageBox.Show("Idle_Mode_Click_Fail\n");
            }
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C Close Fail\n");
            }
        }

        /// <summary>
        /// Same message-only failure handling as the idle handlers. cur needs no initial value
        /// because it is an out argument.
        /// </summary>
        private void Get_Mode_Click(object sender, RoutedEventArgs e)
        {
            int ret = mCypressI2c.Open(0);

            if (ret < 0)
            {
                MessageBox.Show("I2C Open Fail\n");
            }
            byte IDLE = 0x00, cur;
            ret = mDdp343x.IDLE_MODE_GET(out IDLE, out cur);
            if (ret < 0)
            {
                MessageBox.Show("Get_Idle_Mode_Fail\n");
            }

            // Shows the two bytes from IDLE_MODE_GET as decimal numbers separated by a space, for
            // example "1 0".
            Mode.Text = IDLE.ToString() + " " + cur.ToString();

            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C Close Fail\n");
            }


        }

        /// <summary>
        /// Calls ResetDevice between open and close, with message-only failure handling.
        /// </summary>
        private void Reset_Device(object sender, RoutedEventArgs e)
        {
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C Open Fail.");
            }

            ret = mDdp343x.ResetDevice();
            if (ret < 0)
            {
                MessageBox.Show("Reset Device Fail.");
            }

            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C Close Fail.");
            }
        }

        /// <summary>
        /// Calls SetI2CMODE with true and then with false within one I2C session. The messages call
        /// the first call the write step and the second the read step.
        /// </summary>
        private void Reset_I2C(object sender, RoutedEventArgs e)
        {
            bool I2CMODE = true;
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C Open Fail.");
            }

            ret = mDdp343x.SetI2CMODE(I2CMODE);
            if (ret < 0)
            {
                MessageBox.Show("Reset I2C Write Fail.");
            }

            I2CMODE = false;
            ret = mDdp343x.SetI2CMODE(I2CMODE);
            if (ret < 0)
            {
                MessageBox.Show("Reset I2C Read Fail.");
            }

            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C Close Fail.");
            }
        }

        /// <summary>
        /// Sends on to all three channels through I2C, then re-reads the flags so the combo shows
        /// what the board reports. Also runs when the power-on handler checks this radio.
        /// </summary>
        private void I2C_LED_Enable_Checked(object sender, RoutedEventArgs e)
        {
            bool on = true;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetLedOnOff(on, on, on);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetLedOnOff FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
            showLedOnOffStatus();
        }

        /// <summary>
        /// Same as I2C_LED_Enable_Checked but sends off to all three channels.
        /// </summary>
        private void I2C_LED_Disable_Checked(object sender, RoutedEventArgs e)
        {
            bool on = false;
            mDdp343x.ClearLog();
            int ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C OPEN FAIL!!!\n" + errorState(ret));
                return;
            }
            ret = mDdp343x.SetLedOnOff(on, on, on);
            if (ret < 0)
            {
                MessageBox.Show("I2C SetLedOnOff FAIL!!!\n" + errorState(ret));
                ShowLog(mDdp343x.GetLog());
                mCypressI2c.Close();
                return;
            }
            ShowLog(mDdp343x.GetLog());
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C CLOSE FAIL!!!\n" + errorState(ret));
                return;
            }
            showLedOnOffStatus();
        }

        /// <summary>
        /// For machine indexes 0 and 1 the handler does nothing, so when
        /// TypeOfMachine_SelectionChanged checks this radio for those indexes, nothing is written
        /// to GPIO.
        /// </summary>
        private void GPIO_LED_Enable_Checked(object sender, RoutedEventArgs e)
        {
            if (TypeOfMachine.SelectedIndex != 0 && TypeOfMachine.SelectedIndex != 1)
            {
                bool on = true;
                mDdp343x.ClearLog();
                int ret = mCypressGpio.Open(0);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO OPEN FAIL!!!\n" + errorState(ret));
                    return;
                }
                ret = mDdp343x.SetGpioLedOnOff(on);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO SetLedOn FAIL!!!\n" + errorState(ret));
                    ShowLog(mDdp343x.GetLog());
                    mCypressGpio.Close();
                    return;
                }
                ret = mCypressGpio.Close();
                if (ret < 0)
                {
                    MessageBox.Show("GPIO Communication FAIL!!!" + errorState(ret));
                    return;
                }
                showLedOnOffStatus();
            }
            
        }

        /// <summary>
        /// Same guard as GPIO_LED_Enable_Checked. Here the write is SetGpioLedOnOff(false), and the
        /// LED display is refreshed afterwards.
        /// </summary>
        private void GPIO_LED_Disable_Checked(object sender, RoutedEventArgs e)
        {
            if (TypeOfMachine.SelectedIndex != 0 && TypeOfMachine.SelectedIndex != 1)
            {
                bool on = false;
                mDdp343x.ClearLog();
                int ret = mCypressGpio.Open(0);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO OPEN FAIL!!!\n" + errorState(ret));
                    return;
				}
				ret = mDdp343x.SetGpioLedOnOff(on);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO SetLedOn FAIL!!!\n" + errorState(ret));
                    ShowLog(mDdp343x.GetLog());
                    mCypressGpio.Close();
                    return;
                }
                ret = mCypressGpio.Close();
                if (ret < 0)
                {
                    MessageBox.Show("GPIO Communication FAIL!!!" + errorState(ret));
                    return;
                }
                showLedOnOffStatus();
            }
			
        }
        #endregion
        /// <summary>
        /// Reads the LED flags over I2C and sets ComboBoxLedEnable to 1 for on or 0 for off,
        /// judging "on" differently for each machine index. An index outside 0 to 3 leaves the
        /// combo unchanged. It opens and closes its own sessions, and its callers here call it only
        /// after closing theirs. The 50 ms sleep runs on the UI thread.
        /// </summary>
        private void showLedOnOffStatus()
        {
            Thread.Sleep(50);
            int ret;
            bool ledOn_Red, ledOn_Green, ledOn_Blue;
            Console.WriteLine("In Check Status");
			
            ret = mCypressI2c.Open(0);
            if (ret < 0)
            {
                MessageBox.Show("I2C Communication FAIL!!!" + errorState(ret));
                return;
            }
            // Machine index 0 judges ON by the green flag, index 1 by the blue one.
            ret = mDdp343x.GetLedOnOff(out ledOn_Red, out ledOn_Green, out ledOn_Blue);
            if (ret < 0)
            {
                MessageBox.Show("I2C GetLedOnOff FAIL!!!" + errorState(ret));
                mCypressI2c.Close();
                return;
            }
            ret = mCypressI2c.Close();
            if (ret < 0)
            {
                MessageBox.Show("I2C Communication FAIL!!!" + errorState(ret));
                return;
            }
            if (TypeOfMachine.SelectedIndex == 0) {
                if (ledOn_Green) {
                    ComboBoxLedEnable.SelectedIndex = 1;
                } else {
                    ComboBoxLedEnable.SelectedIndex = 0;
                }
            } else if (TypeOfMachine.SelectedIndex == 1) {
                if (ledOn_Blue) {
                    ComboBoxLedEnable.SelectedIndex = 1;
                } else {
                    ComboBoxLedEnable.SelectedIndex = 0;
                }
            } else if ((TypeOfMachine.SelectedIndex == 2) || (TypeOfMachine.SelectedIndex == 3)) {
                // The GPIO read happens after I2C has been closed. The red and green I2C flags are
                // not consulted for these indexes.
                ret = mCypressGpio.Open(0);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO OPEN FAIL!!!\n" + errorState(ret));
                    return;
                }
                byte Green_GPIO = 0xff;
                ret = mDdp343x.GetGpioLedOnOff(out Green_GPIO);
                if (ret < 0)
                {
                    MessageBox.Show("GPIO GetLedOnOff FAIL!!!\n" + errorState(ret));
                    ShowLog(mDdp343x.GetLog());
                    mCypressGpio.Close();
                    return;
                }
                Console.WriteLine("NVR2/NVR2+ GPIO STATUS : {0}", Green_GPIO);
                Console.WriteLine("Current BLUE is True : {0}", ledOn_Blue);
                ret = mCypressGpio.Close();
                if (ret < 0)
                {
                    MessageBox.Show("GPIO Communication FAIL!!!" + errorState(ret));
                    return;
                }
                // Both conditions must hold: a blue flag of true with GPIO 0 shows off, and a blue
                // flag of true with GPIO 1 shows on.
                if (ledOn_Blue && Green_GPIO.Equals(0x01))
                {
                    ComboBoxLedEnable.SelectedIndex = 1;
                    Console.WriteLine("In the ShowStatus");
                }
                else
                {
                    ComboBoxLedEnable.SelectedIndex = 0;
                }
				
            }
        }
        /// <summary>
        /// Both branches enable every control listed in UIStatus. Indexes 0 and 1 then disable the
        /// GPIO LED radios and check GPIO_LED_Enable, whose handler does nothing for those indexes,
        /// so changing the type sends nothing to the device.
        /// </summary>
        private void TypeOfMachine_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TypeOfMachine.SelectedIndex == 0 || TypeOfMachine.SelectedIndex == 1) {
                UIStatus(true);
                GPIO_LED_Enable.IsEnabled = false;
                GPIO_LED_Disable.IsEnabled = false;
                GPIO_LED_Enable.IsChecked = true;
            } else {
                UIStatus(true);
            }

        }
        /// <summary>
        /// Enables or disables the device controls as a group. Controls not listed here, such as
        /// ComboBoxLedEnable and TypeOfMachine, keep their own state.
        /// </summary>
        private void UIStatus(bool IsEnable)
        {
            RadioProjectorOn.IsEnabled = IsEnable;
            RadioProjectorOff.IsEnabled = IsEnable;
            CBHostIrq.IsEnabled = IsEnable;
            I2C_LED_Enable.IsEnabled = IsEnable;
            I2C_LED_Disable.IsEnabled = IsEnable;
            GPIO_LED_Enable.IsEnabled = IsEnable;
            GPIO_LED_Disable.IsEnabled = IsEnable;
            ButtonApplyLedOnOff.IsEnabled = IsEnable;
            ButtonSetLedCurrent.IsEnabled = IsEnable;
            ButtonGetLedCurrent.IsEnabled = IsEnable;
            ButtonFlashLedCurrent.IsEnabled = IsEnable;
            ButtonGetTemperature.IsEnabled = IsEnable;
            ButtonGetLight.IsEnabled = IsEnable;
            ButtonFlashFlip.IsEnabled = IsEnable;
            RadioProjectorFlipH.IsEnabled = IsEnable;
            RadioProjectorFlipV.IsEnabled = IsEnable;
            RadioProjectorFlipHV.IsEnabled = IsEnable;
            RadioProjectorFlipNo.IsEnabled = IsEnable;
            RadioPatternExt.IsEnabled = IsEnable;
            RadioPatternRamp.IsEnabled = IsEnable;
            RadioPatternChecker.IsEnabled = IsEnable;
            ButtonGetLedOnOff.IsEnabled = IsEnable;
        }
    }
}
