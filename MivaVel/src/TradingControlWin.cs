/*
 * Shows a trading panel whose controls depend on the model type, stores its quantity and stop,
 * take-profit and break-even values in a config section named "TRADING_" plus the model name, and
 * passes order and live-stop requests to the owning MainWin. Typing a different value into any
 * combo enters an edit mode through EnableDisableControls. In that mode every other control is
 * disabled, Apply and Cancel are enabled, and the main window is asked to pause. Apply checks and
 * commits the edited value, Cancel restores all texts from the fields, and both end the pause.
 * ConfigureLayout must run before ReadSettings or WriteSettings do anything, because both skip
 * while CurrModel is Invalid. AppWin is set only when the form is shown, so Apply, Cancel and the
 * order buttons need a shown form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ConfigLib;

namespace MivaVel
{
public partial class TradingControlWin : Form
{
/// <summary>
/// Owning main window, cast from Owner in the Shown handler; it stays null until then, and the
/// check-box handlers test for that.
/// </summary>
MainWin AppWin;
MainWin.ModelTypes CurrModel;
bool TradingEnabled;
/// <summary>
/// Open-order count last passed to ChangeRunningValues; it gates the close buttons, the live stop
/// combos and turning break-even on.
/// </summary>
int OrdersCount;
int QuantityValue;
int StopLossValue;
int TakeProfitValue;
int GlobalStopLossValue;
int GlobalTakeProfitValue;
bool GlobalStopLossEnabled;
bool GlobalTakeProfitEnabled;
/// <summary>
/// Live stop and take values, reported by the app or accepted by it on Apply; they are kept apart
/// from the stored defaults GlobalStopLossValue and GlobalTakeProfitValue.
/// </summary>
int GlobalStopLossCurrent;
int GlobalTakeProfitCurrent;
int BreakEvenValue;
int BreakEvenTrigValue;
/// <summary>
/// Minimum gap kept between the break-even stop and its trigger; it is read from config with 15 as
/// the default.
/// </summary>
int BreakEvenMargin;
bool BreakEvenEnabled;
bool BreakEvenTrigEnabled;

/// <summary>
/// Fills every combo with preset lists and sets starting values before any model is chosen.
/// </summary>
public TradingControlWin()
{
    int[]  quantity = new int[10] { 1000, 2000, 5000, 10000, 25000, 50000, 100000,
                                  250000, 500000, 1000000 };

    int[]  stopLoss = new int[10] { 0, 50, 100, 150, 250, 500, 750, 1000, 1500, 2000 };
    int    i;

    InitializeComponent();

    ResourceSupport.AssignControlLabels(this, null);
    
    for (i = 0; i < quantity.Length; i++)
        QuantityCombo.Items.Add(quantity[i]);
    // Default size is the fourth preset, 10000.
    QuantityValue = quantity[3];

    for (i = 0; i < stopLoss.Length; i++)
    {
        // Loss-side combos get the negated presets (0, -50 … -2000), and profit-side combos get
        // them unchanged.
        StopLossCombo.Items.Add(-stopLoss[i]);
        TakeProfitCombo.Items.Add(stopLoss[i]);
        GlobalStopCombo.Items.Add(-stopLoss[i]);
        GlobalTakeCombo.Items.Add(stopLoss[i]);
        GlobalStopCurrent.Items.Add(-stopLoss[i]);
        GlobalTakeCurrent.Items.Add(stopLoss[i]);
        BreakEvenCombo.Items.Add(-stopLoss[i]);
        BreakEvenTrigCombo.Items.Add(-stopLoss[i]);
    }
    StopLossValue = 0;
    TakeProfitValue = 0;
    
    GlobalStopLossValue = 0;
    GlobalTakeProfitValue = 0;
    GlobalStopCheck.Checked = false;
    GlobalTakeCheck.Checked = false;
    // Item 0 is 0, which equals the zero field, so the TextChanged this raises does not enter edit
    // mode.
    GlobalStopCurrent.SelectedIndex = 0;
    GlobalTakeCurrent.SelectedIndex = 0;
    
    BreakEvenValue = 0;
    BreakEvenTrigValue = 0;
    BreakEvenCheck.Checked = false;
    BreakEvenTrigCheck.Checked = false;

    CurrModel = MainWin.ModelTypes.Invalid;
}

void TradingControlWin_Shown(Object sender, EventArgs e)
{
    // The cast fails if the owner is not a MainWin; with no owner, AppWin stays null.
    AppWin = (MainWin)Owner;
}

void TradingControlWin_Activated(Object sender, EventArgs e)
{
    QuantityLabel.Select();
}

/// <summary>
/// Saves the outgoing model's values under its own section, switches the model and the visible
/// panels, then loads the new model's section, so each model keeps separate settings.
/// </summary>
internal void ConfigureLayout(ConfigurationData config, MainWin.ModelTypes typ)
{
    WriteSettings(config);

    CurrModel = typ;
    Text = CurrModel.ToString() + " - Trading Panel";
    switch (CurrModel)
    {
        case MainWin.ModelTypes.Standard:
            StandardContainer.Visible = true;
            NormStopContainer.Visible = true;
            GlobalStopContainer.Visible = false;
            BreakEvenContainer.Visible = false;
            ApplyCancelContainer.Visible = true;
            break;
        
        case MainWin.ModelTypes.Zen10:
            StandardContainer.Visible = true;
            NormStopContainer.Visible = false;
            GlobalStopContainer.Visible = true;
            BreakEvenContainer.Visible = true;
            ApplyCancelContainer.Visible = true;
            break;

        // Any other model shows only the size and order buttons plus Apply/Cancel.
        default:
            StandardContainer.Visible = true;
            NormStopContainer.Visible = false;
            GlobalStopContainer.Visible = false;
            BreakEvenContainer.Visible = false;
            ApplyCancelContainer.Visible = true;
            break;
    }
    ReadSettings(config);
}

internal void UpdateCurrencySymbol(string symstr)
{
	// Needs at least two space-separated parts; for example "A B" gives "Size B (A)", and a string
	// without a space throws on index 1.
	string[] stringparts = symstr.Split(' ');
    QuantityLabel.Text = "Size " + stringparts[1] + " (" + stringparts[0] + ")";
}

/// <summary>
/// Each key falls back to the current field when absent. Setting a combo's Text after its field is
/// set keeps IsSameValue true, so loading does not enter edit mode.
/// </summary>
internal void ReadSettings(ConfigurationData config)
{
    if (CurrModel != MainWin.ModelTypes.Invalid)
    {
        String modstr = "TRADING_" + CurrModel.ToString();

        // load current settings
        QuantityValue = config.GetInt(modstr, "Quantity", QuantityValue);
        QuantityCombo.Text = QuantityValue.ToString();
        if (CurrModel == MainWin.ModelTypes.Standard)
        {
            StopLossValue = config.GetInt(modstr, "StopLoss", StopLossValue);
            StopLossCombo.Text = StopLossValue.ToString();
            TakeProfitValue = config.GetInt(modstr, "TakeProfit", TakeProfitValue);
            TakeProfitCombo.Text = TakeProfitValue.ToString();
        }
        if (CurrModel == MainWin.ModelTypes.Zen10)
        {
            GlobalStopLossValue = config.GetInt(modstr, "GlobalStopLoss", GlobalStopLossValue);
            GlobalStopCombo.Text = GlobalStopLossValue.ToString();
            GlobalStopLossEnabled = config.GetBool(modstr, "GlobalStopLossOn", GlobalStopCheck.Checked);
            // Assigning Checked runs GlobalStopCheck_CheckedChanged. If the flag is true and
            // AppWin is set, the app is asked to apply the live stop, and a refusal unchecks the
            // box again.
            GlobalStopCheck.Checked = GlobalStopLossEnabled;

            GlobalTakeProfitValue = config.GetInt(modstr, "GlobalTakeProfit", GlobalTakeProfitValue);
            GlobalTakeCombo.Text = GlobalTakeProfitValue.ToString();
            GlobalTakeProfitEnabled = config.GetBool(modstr, "GlobalTakeProfitOn", GlobalTakeCheck.Checked);
            GlobalTakeCheck.Checked = GlobalTakeProfitEnabled;

            BreakEvenMargin = config.GetInt(modstr, "BreakEvenMargin", 15);
            BreakEvenValue = config.GetInt(modstr, "BreakEvenStop", BreakEvenValue);
            BreakEvenCombo.Text = BreakEvenValue.ToString();
            BreakEvenTrigValue = config.GetInt(modstr, "BreakEvenTrigger", BreakEvenTrigValue);
            // Raises the trigger to at least stop plus margin; for example stop -50 and margin 15
            // turn a stored trigger of -100 into -35.
            BreakEvenTrigValue = Math.Max(BreakEvenTrigValue, BreakEvenValue + BreakEvenMargin);
            BreakEvenTrigCombo.Text = BreakEvenTrigValue.ToString();
            // Only the trigger's enabled flag is stored; BreakEvenEnabled is not saved and comes
            // only from BreakEvenCheck.
            BreakEvenTrigEnabled = config.GetBool(modstr, "BreakEvenActive", BreakEvenTrigCheck.Checked);
            BreakEvenTrigCheck.Checked = BreakEvenTrigEnabled;
        }
    }
}

/// <summary>
/// Mirrors ReadSettings key by key, writing only the keys of the current model.
/// </summary>
internal void WriteSettings(ConfigurationData config)
{
    if (CurrModel != MainWin.ModelTypes.Invalid)
    {
        String modstr = "TRADING_" + CurrModel.ToString();

        // write updated values
        config.SetInt(modstr, "Quantity", QuantityValue);
        if (CurrModel == MainWin.ModelTypes.Standard)
        {
            config.SetInt(modstr, "StopLoss", StopLossValue);
            config.SetInt(modstr, "TakeProfit", TakeProfitValue);
        }
        if (CurrModel == MainWin.ModelTypes.Zen10)
        {
            config.SetInt(modstr, "GlobalStopLoss", GlobalStopLossValue);
            config.SetBool(modstr, "GlobalStopLossOn", GlobalStopLossEnabled);
            config.SetInt(modstr, "GlobalTakeProfit", GlobalTakeProfitValue);
            config.SetBool(modstr, "GlobalTakeProfitOn", GlobalTakeProfitEnabled);

            config.SetInt(modstr, "BreakEvenStop", BreakEvenValue);
            config.SetInt(modstr, "BreakEvenTrigger", BreakEvenTrigValue);
            config.SetBool(modstr, "BreakEvenActive", BreakEvenTrigEnabled);
            config.SetInt(modstr, "BreakEvenMargin", BreakEvenMargin);
        }
    }
}

// Method for app to retrieve trading settings

internal int GetQuantity()
{
    return QuantityValue;
}

internal int GetStopLoss()
{
    return StopLossValue;
}

internal int GetTakeProfit()
{
    return TakeProfitValue;
}

internal int GetGlobalStopLoss(out bool active)
{
    active = GlobalStopLossEnabled;
    return GlobalStopLossValue;
}

internal int GetGlobalTakeProfit(out bool active)
{
    active = GlobalTakeProfitEnabled;
    return GlobalTakeProfitValue;
}

/// <summary>
/// The flag reflects BreakEvenCheck, which can be on only while orders are open and the app
/// accepted the stop.
/// </summary>
internal int GetBreakEven(out bool active)
{
    active = BreakEvenEnabled;
    return BreakEvenValue;
}

internal int GetBreakEvenTrigger(out bool active)
{
    active = BreakEvenTrigEnabled;
    return BreakEvenTrigValue;
}
            
// Methods for app to change display or current settings

internal void ChangeRunningValues(int numorders, int curstop, int curtake)
{
    bool anychgs = false;

    if (GlobalStopLossCurrent != curstop)
    {
        // The field is set before Text so that TextChanged sees equal values and does not start
        // edit mode.
        GlobalStopLossCurrent = curstop;
        GlobalStopCurrent.Text = curstop.ToString();
        anychgs = true;
    }
    if (GlobalTakeProfitCurrent != curtake)
    {
        GlobalTakeProfitCurrent = curtake;
        GlobalTakeCurrent.Text = curtake.ToString();
        anychgs = true;
    }
    if (OrdersCount != numorders)
    {
        OrdersCount = numorders;
        anychgs = true;
        // Unchecking runs BreakEvenCheck_CheckedChanged, which clears BreakEvenEnabled.
        if (OrdersCount == 0)
        {
            // Force break-even off if no open orders
            BreakEvenCheck.Checked = false;
        }
    }
    if (anychgs)
    {
        // Also re-runs EnableDisableControls so the close buttons and live combos follow the new
        // order count, and asks AppWin to resume.
        CancelChanges_Click(null, null);
    }
}

/// <summary>
/// Stores whether trading is allowed and refreshes the controls in normal mode, which also drops
/// any edit mode.
/// </summary>
internal void EnableControls(bool enable)
{
    TradingEnabled = enable;
    EnableDisableControls(null);
}

/// <summary>
/// Checking the box goes through BreakEvenCheck_CheckedChanged, so it still needs open orders and
/// the app's acceptance.
/// </summary>
internal void ActivateBreakEven()
{
    if (BreakEvenTrigEnabled && !BreakEvenEnabled)
    {
        BreakEvenCheck.Checked = true;
    }
}

// Edit handlers needed to enable Apply/Cancel buttons

void QuantityCombo_TextChanged(Object sender, EventArgs e)
{
    // Unparseable text counts as unchanged, so only a number different from the stored value
    // starts edit mode; the same pattern holds for every combo below.
    if (!IsSameValue(QuantityCombo.Text, QuantityValue))
    {
        EnableDisableControls(QuantityCombo);
    }
}

void QuantityCombo_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(QuantityCombo.Text, out refval))
    {
        refval = QuantityValue;
    }
    // Rebuilds the list around the typed value, or the stored one, in whole thousands with a
    // minimum of 1000.
    PopulateComboValues(QuantityCombo, refval, 1000, Int32.MaxValue, 1000);
}

// Trading control event handlers

void BuyButton_Click(Object sender, EventArgs e)
{
    // true selects buy and false sell; CloseButton and CloseAllButton pass false and true in the
    // same way.
    AppWin.OrderReqOpen(true);
}

void SellButton_Click(Object sender, EventArgs e)
{
    AppWin.OrderReqOpen(false);
}

void CloseButton_Click(Object sender, EventArgs e)
{
    AppWin.OrderReqClose(false);
}

void CloseAllButton_Click(Object sender, EventArgs e)
{
    AppWin.OrderReqClose(true);
}

// More Edit handlers needed to enable Apply/Cancel buttons

void StopLossCombo_TextChanged(Object sender, EventArgs e)
{
    if (!IsSameValue(StopLossCombo.Text, StopLossValue))
    {
        EnableDisableControls(StopLossCombo);
    }
}

void StopLossCombo_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(StopLossCombo.Text, out refval))
    {
        refval = StopLossValue;
    }
    // Stop-loss suggestions are capped at 0, matching Apply's rule that a stop may not be
    // positive.
    PopulateComboValues(StopLossCombo, refval, Int32.MinValue, 0, 1);
}

void TakeProfitCombo_TextChanged(Object sender, EventArgs e)
{
    if (!IsSameValue(TakeProfitCombo.Text, TakeProfitValue))
    {
        EnableDisableControls(TakeProfitCombo);
    }
}

void TakeProfitCombo_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(TakeProfitCombo.Text, out refval))
    {
        refval = TakeProfitValue;
    }
    PopulateComboValues(TakeProfitCombo, refval, 0, Int32.MaxValue, 1);
}

void GlobalStopCombo_TextChanged(Object sender, EventArgs e)
{
    if (!IsSameValue(GlobalStopCombo.Text, GlobalStopLossValue))
    {
        EnableDisableControls(GlobalStopCombo);
    }
}

void GlobalStopCombo_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(GlobalStopCombo.Text, out refval))
    {
        refval = GlobalStopLossValue;
    }
    PopulateComboValues(GlobalStopCombo, refval, Int32.MinValue, 0, 1);
}

/// <summary>
/// Checking first sets the flag and asks the app to apply the live stop. A refusal unchecks the
/// box, which re-enters this handler. The last line syncs the flag with the box in every case.
/// </summary>
void GlobalStopCheck_CheckedChanged(Object sender, EventArgs e)
{
    if (GlobalStopCheck.Checked)
    {
        GlobalStopLossEnabled = true;
        if ((AppWin != null) && !AppWin.ApplyNewGlobalStopLoss(GlobalStopLossCurrent))
        {
            GlobalStopCheck.Checked = false;
        }
    }
    GlobalStopLossEnabled = GlobalStopCheck.Checked;
}

void GlobalStopCurrent_TextChanged(Object sender, EventArgs e)
{
    if (!IsSameValue(GlobalStopCurrent.Text, GlobalStopLossCurrent))
    {
        EnableDisableControls(GlobalStopCurrent);
    }
}

void GlobalStopCurrent_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(GlobalStopCurrent.Text, out refval))
    {
        refval = GlobalStopLossCurrent;
    }
    // Live values have no sign limit.
    PopulateComboValues(GlobalStopCurrent, refval, Int32.MinValue, Int32.MaxValue, 1);
}

void GlobalTakeCombo_TextChanged(Object sender, EventArgs e)
{
    if (!IsSameValue(GlobalTakeCombo.Text, GlobalTakeProfitValue))
    {
        EnableDisableControls(GlobalTakeCombo);
    }
}

void GlobalTakeCombo_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(GlobalTakeCombo.Text, out refval))
    {
        refval = GlobalTakeProfitValue;
    }
    PopulateComboValues(GlobalTakeCombo, refval, 0, Int32.MaxValue, 1);
}

void GlobalTakeCheck_CheckedChanged(Object sender, EventArgs e)
{
    if (GlobalTakeCheck.Checked)
    {
        GlobalTakeProfitEnabled = true;
        if ((AppWin != null) && !AppWin.ApplyNewGlobalTakeProfit(GlobalTakeProfitCurrent))
        {
            GlobalTakeCheck.Checked = false;
        }
    }
    GlobalTakeProfitEnabled = GlobalTakeCheck.Checked;
}

void GlobalTakeCurrent_TextChanged(Object sender, EventArgs e)
{
    if (!IsSameValue(GlobalTakeCurrent.Text, GlobalTakeProfitCurrent))
    {
        EnableDisableControls(GlobalTakeCurrent);
    }
}

void GlobalTakeCurrent_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(GlobalTakeCurrent.Text, out refval))
    {
        refval = GlobalTakeProfitCurrent;
    }
    PopulateComboValues(GlobalTakeCurrent, refval, Int32.MinValue, Int32.MaxValue, 1);
}

void BreakEvenCombo_TextChanged(Object sender, EventArgs e)
{
    if (!IsSameValue(BreakEvenCombo.Text, BreakEvenValue))
    {
        EnableDisableControls(BreakEvenCombo);
    }
}

void BreakEvenCombo_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(BreakEvenCombo.Text, out refval))
    {
        refval = BreakEvenValue;
    }
    // Suggestions stay at least the margin below the trigger; for example trigger 100 and margin
    // 15 give a maximum of 85.
    PopulateComboValues(BreakEvenCombo, refval, Int32.MinValue, BreakEvenTrigValue - BreakEvenMargin, 1);
}

void BreakEvenCheck_CheckedChanged(Object sender, EventArgs e)
{
    // With no open orders the check is undone at once, so break-even can be active only while
    // orders exist.
    if (BreakEvenCheck.Checked)
    {
        if (OrdersCount > 0)
        {
            BreakEvenEnabled = true;
            if ((AppWin != null) && !AppWin.ApplyNewBreakEven(BreakEvenValue))
            {
                BreakEvenCheck.Checked = false;
            }
        }
        else
        {
            BreakEvenCheck.Checked = false;
        }
    }
    BreakEvenEnabled = BreakEvenCheck.Checked;
}

void BreakEvenTrigCombo_TextChanged(Object sender, EventArgs e)
{
    if (!IsSameValue(BreakEvenTrigCombo.Text, BreakEvenTrigValue))
    {
        EnableDisableControls(BreakEvenTrigCombo);
    }
}

void BreakEvenTrigCombo_DropDown(Object sender, EventArgs e)
{
    int refval;
    if (!Int32.TryParse(BreakEvenTrigCombo.Text, out refval))
    {
        refval = BreakEvenTrigValue;
    }
    PopulateComboValues(BreakEvenTrigCombo, refval, BreakEvenValue + BreakEvenMargin, Int32.MaxValue, 1);
}

/// <summary>
/// The trigger flag only records the choice; the break-even itself is switched on later through
/// ActivateBreakEven.
/// </summary>
void BreakEvenTrigCheck_CheckedChanged(Object sender, EventArgs e)
{
    BreakEvenTrigEnabled = BreakEvenTrigCheck.Checked;
}

/// <summary>
/// Apply is enabled only in edit mode, where only the edited combo is enabled, so exactly one value
/// is validated here. Int32.TryParse accepts the trailing space that PopulateComboValues adds to
/// items.
/// </summary>
void ApplyChanges_Click(Object sender, EventArgs e)
{
    int newval;

    if (QuantityCombo.Enabled)
    {
        // Sizes below 1 or non-numeric text revert to the stored size.
        if (!Int32.TryParse(QuantityCombo.Text, out newval) || (newval < 1))
        {
            QuantityCombo.Text = QuantityValue.ToString();
        }
        else
        {
             QuantityValue = newval;
        }
    }
    if (StopLossCombo.Enabled)
    {
        if (!Int32.TryParse(StopLossCombo.Text, out newval) || (newval > 0))
        {
            StopLossCombo.Text = StopLossValue.ToString();
        }
        else
        {
             StopLossValue = newval;
        }
    }
    if (TakeProfitCombo.Enabled)
    {
        if (!Int32.TryParse(TakeProfitCombo.Text, out newval) || (newval < 0))
        {
            TakeProfitCombo.Text = TakeProfitValue.ToString();
        }
        else
        {
             TakeProfitValue = newval;
        }
    }
    if (GlobalStopCombo.Enabled)
    {
        if (!Int32.TryParse(GlobalStopCombo.Text, out newval))
        {
            GlobalStopCombo.Text = GlobalStopLossValue.ToString();
        }
        else
        {
             GlobalStopLossValue = newval;
        }
    }
    if (GlobalTakeCombo.Enabled)
    {
        if (!Int32.TryParse(GlobalTakeCombo.Text, out newval))
        {
            GlobalTakeCombo.Text = GlobalTakeProfitValue.ToString();
        }
        else
        {
             GlobalTakeProfitValue = newval;
        }
    }
    if (GlobalStopCurrent.Enabled)
    {
        if (!Int32.TryParse(GlobalStopCurrent.Text, out newval))
        {
            GlobalStopCurrent.Text = GlobalStopLossCurrent.ToString();
        }
        else if (AppWin.ApplyNewGlobalStopLoss(newval))
        {
             GlobalStopLossCurrent = newval;
        }
        else
        {
            GlobalStopCurrent.Text = GlobalStopLossCurrent.ToString();
        }
    }
    if (GlobalTakeCurrent.Enabled)
    {
        if (!Int32.TryParse(GlobalTakeCurrent.Text, out newval))
        {
            GlobalTakeCurrent.Text = GlobalTakeProfitCurrent.ToString();
        }
        else if (AppWin.ApplyNewGlobalTakeProfit(newval))
        {
             GlobalTakeProfitCurrent = newval;
        }
        else
        {
            GlobalTakeCurrent.Text = GlobalTakeProfitCurrent.ToString();
        }
    }
    if (BreakEvenCombo.Enabled)
    {
        if (Int32.TryParse(BreakEvenCombo.Text, out newval))
        {
            // Caps the stop at trigger minus margin; for example trigger 100, margin 15 and input
            // 90 give 85. A refusal by the app keeps the old value.
            newval = Math.Min(newval, BreakEvenTrigValue - BreakEvenMargin);
            if (AppWin.ApplyNewBreakEven(newval))
            {
                 BreakEvenValue = newval;
            }
        }
        // The text always ends up showing the committed value, including after a parse failure.
        BreakEvenCombo.Text = BreakEvenValue.ToString();
    }
    if (BreakEvenTrigCombo.Enabled)
    {
        if (Int32.TryParse(BreakEvenTrigCombo.Text, out newval))
        {
            // Raises the trigger to at least stop plus margin; no app call is made for it.
            newval = Math.Max(newval, BreakEvenValue + BreakEvenMargin);
             BreakEvenTrigValue = newval;
        }
        BreakEvenTrigCombo.Text = BreakEvenTrigValue.ToString();
    }
    
    // Returns to normal mode before un-pausing, because EnableDisableControls pauses only while
    // editing.
    EnableDisableControls(null);
    QuantityLabel.Select();

    // Resume rate processing
    AppWin.RequestPause(false);
}

/// <summary>
/// Restores every combo from its field; the TextChanged events this raises see equal values and so
/// do not restart edit mode.
/// </summary>
void CancelChanges_Click(Object sender, EventArgs e)
{
    QuantityCombo.Text = QuantityValue.ToString();
    StopLossCombo.Text = StopLossValue.ToString();
    TakeProfitCombo.Text = TakeProfitValue.ToString();
    
    GlobalStopCombo.Text = GlobalStopLossValue.ToString();
    GlobalTakeCombo.Text = GlobalTakeProfitValue.ToString();
    GlobalStopCurrent.Text = GlobalStopLossCurrent.ToString();
    GlobalTakeCurrent.Text = GlobalTakeProfitCurrent.ToString();
    
    BreakEvenCombo.Text = BreakEvenValue.ToString();
    BreakEvenTrigCombo.Text = BreakEvenTrigValue.ToString();

    EnableDisableControls(null);
    QuantityLabel.Select();

    // Resume rate processing
    AppWin.RequestPause(false);
}

// Supporting utility methods

void EnableDisableControls(ComboBox editing)
{
    bool tradeon;

    // A null argument means normal mode; otherwise only the combo being edited stays enabled.
    bool noedit = (editing == null);
    // Enable/disable main buttons
    tradeon = TradingEnabled && noedit;
    QuantityCombo.Enabled = ((editing == QuantityCombo) || noedit);
    BuyButton.Enabled = tradeon;
    SellButton.Enabled = tradeon;
    // Close actions also need at least one open order.
    CloseButton.Enabled = tradeon && (OrdersCount > 0);
    CloseAllButton.Enabled = tradeon && (OrdersCount > 0);

    // Enable/disable individual type controls

    StopLossCombo.Enabled = ((editing == StopLossCombo) || noedit);
    TakeProfitCombo.Enabled = ((editing == TakeProfitCombo) || noedit);
    
    GlobalStopCombo.Enabled = ((editing == GlobalStopCombo) || noedit);
    GlobalTakeCombo.Enabled = ((editing == GlobalTakeCombo) || noedit);
    GlobalStopCheck.Enabled = noedit;
    GlobalTakeCheck.Enabled = noedit;
    // Outside of editing them, live combos are usable only when trading is on and orders are open.
    GlobalStopCurrent.Enabled = ((editing == GlobalStopCurrent) || (tradeon && (OrdersCount > 0)));
    GlobalTakeCurrent.Enabled = ((editing == GlobalTakeCurrent) || (tradeon && (OrdersCount > 0)));
    
    BreakEvenCheck.Enabled = noedit;
    BreakEvenCombo.Enabled = ((editing == BreakEvenCombo) || noedit);
    BreakEvenTrigCheck.Enabled = noedit;
    BreakEvenTrigCombo.Enabled = ((editing == BreakEvenTrigCombo) || noedit);
    
    // Enable/disable Apply/Cancel buttons based on whether in edit mode
    ApplyChanges.Enabled = !noedit;
    CancelChanges.Enabled = !noedit;

    // Pause rate processing while editing
    if ((AppWin != null) && !noedit)
    {
        // Pausing is requested on every edit; resuming is left to Apply and Cancel.
        AppWin.RequestPause(true);
    }
}

/// <summary>
/// Treats invalid text as equal to val; for example "abc" against 5 returns true.
/// </summary>
bool IsSameValue(string str, int val)
{
    int num;
    if (!Int32.TryParse(str, out num))
    {
        // Same if both invalid too
        num = val;
    }
    return (num == val);
}

/// <summary>
/// Builds suggestions spreading out from origval in units of mult. The gap grows 1.5 times per
/// round and is rounded to coarser steps. Values are clamped to [min, max] and duplicates are
/// skipped. For 100 with mult 1 and min 0, three rounds give 50, 75, 90, 100, 110, 125, 150.
/// </summary>
void PopulateComboValues(ComboBox combo, int origval, int min, int max, int mult)
{
    int i, j, k, pos, step;
    double inc;
    int end;

    // Integer division truncates toward zero, so for example 2500 with mult 1000 becomes 2 and is
    // later shown as 2000.
    origval = origval / mult;
    min = min / mult;
    max = max / mult;
    
	int range = 0;
	// The first increment is 10% of the value's magnitude, but at least 1.
	inc = Math.Abs(origval) * 0.1;
	if (inc < 1.0)
	    inc = 1.0;
	
	step = 1;
	pos = 0;
	
    List<int> values = new List<int>();
	values.Add(origval);
	k = origval;
	j = origval;
	end = origval;
	for (i = 0; i < 10; i++)
	{
	    range+=(int)inc;

	    // Round off to distinct precision ranges to improve aesthetics
		if (range >= 3)
		    step = 5;
	    if (range >= 7)
		    step = 10;
	    if (range >= 18)
		    step = 25;
	    if (range >= 35)
		    step = 50;
	    if (range >= 70)
		    step = 100;
	    if (range >= 200)
		    step = 250;

        // Rounds to the nearest multiple of step below origval; a clamped min is added only once,
        // since later equal values are not below j.
        k = step * (int)Math.Floor((origval-range) / (double)step + 0.5); 
	    if (k <= min)
	    {
	        k = min;
	    }
	    if (k < j)
	    {
            j = k;
            values.Insert(0, j);
	    }
	    
        k = step * (int)Math.Floor((origval+range) / (double)step + 0.5); 
	    if (k >= max)
	    {
	        k = max;
	    }
	    if (k > end)
	    {
            end = k;
            values.Add(end);
	    }
	    
	    inc *= 1.5;
	    // Each round adds at most two values, so the list holds at most twelve entries.
	    if (values.Count > 10)
	        break;
    } 
    
    // Now populate combo immediately
    combo.Items.Clear();
    pos = -1;
    for (i = 0; i < values.Count; i++)
    {
        // Items show the rescaled value with a trailing space.
        combo.Items.Add((mult*values[i]).ToString() + " ");
        if (values[i] == origval)
        {
            pos = i;
        }
    }
    if (pos >= 0)
    {
        // The original value is always in the list; selecting it sets Text, which does not start
        // edit mode because the parsed value is unchanged.
        combo.SelectedIndex = pos;
    }
}

}
}
