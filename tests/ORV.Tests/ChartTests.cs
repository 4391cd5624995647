// The charts' parts that run without WPF: function and input selection, the 2D row filter and series, states, the 3D licence.
#pragma warning disable SYSLIB0011
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ORV.Controls;
using ORV.Controls.Chart3D_LightningChart;
using ORV.OResultData;
using OxyPlot;
using Xunit;

/// <summary>
/// Opens one partial results file per test and drives the chart parts through it: selectors take
/// the data when ORData is set, and saved states are copied through BinaryFormatter; view models
/// whose constructors need WPF are made uninitialized, given their private fields by reflection,
/// and then have one private method invoked.
/// </summary>
public class ChartTests : TempFiles
{
    /// <summary>Net Profit and Drawdown over inputs A (1..4) and B (10, 20); the run A=3, B=20 is missing.</summary>
    const string Ors = "PARTIAL_DATA\nNet Profit|Drawdown\nA|B\nS|S\n1|-1|1|10\n2|-2|2|10\n3|-3|3|10\n4|-4|4|10\n5|-5|1|20\n6|-6|2|20\n8|-8|4|20\n";
    readonly IORData _data;

    public ChartTests()
    {
        // The error flag and message are dropped, and every test relies on this file opening; each
        // selector made below reads this same data.
        _data = Factory.createORData(Write("a.ors", Ors), out _, out _);
    }

    public override void Dispose() { _data.Dispose(); base.Dispose(); }

    NoAxisInputSelector Inputs() => new NoAxisInputSelector { ORData = _data };
    FuncSelector Funcs() => new FuncSelector { ORData = _data };

    static T RoundTrip<T>(T state)
    {
        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, state);
        stream.Position = 0;
        return (T)new BinaryFormatter().Deserialize(stream);
    }

    [Fact]
    public void FuncSelector_OneVisibleSeriaPerFunction_ChangesReportedOnlyInTheFunctionsView()
    {
        var funcs = Funcs();
        var changes = "";
        funcs.VisibleChange += (s, e) => changes += "V" + e.Index;
        funcs.ColorChange += (s, e) => changes += "C" + e.Index;
        funcs.RegViewChange += (s, e) => changes += "R";
        Assert.Equal(new[] { "Net Profit", "Drawdown" }, funcs.Select(f => f.Name));
        Assert.All(funcs, f => Assert.True(f.IsVisible));
        // Hiding function 0 reports V0 and recolouring function 1 reports C1.
        funcs[0].IsVisible = false;
        funcs[1].Color = OxyColors.Red;
        Assert.Equal(1, funcs.FirstVisibleFuncIndex);
        // Only the first of these two sets reports R, since the second does not change the value;
        // by the next line the view is SingleFunction, not the functions view, so hiding function
        // 1 reports no V1.
        funcs.IsViewPopulateInputs = true;
        funcs.IsViewPopulateInputs = true;
        funcs[1].IsVisible = false;
        Assert.Equal(RegView2D.SingleFunction, funcs.RegViewType);
        Assert.False(funcs.IsViewStrategyFunctions);
        Assert.Equal("V0C1R", changes);
    }

    [Fact]
    public void SettingsCancel_RestoresTheBackedUpFunctionsAndLegend()
    {
        var funcs = Funcs();
        // The backup is taken before any edit, and the assertions pass only if State is a snapshot
        // that the later edits leave alone.
        var backup = funcs.State;
        funcs[0].IsVisible = false;
        funcs[1].Color = OxyColors.Red;
        funcs.IsLegendVisible = false;
        funcs.UpdateFromDefault(backup);
        Assert.True(funcs.IsLegendVisible);
        Assert.True(funcs[0].IsVisible);
        Assert.Equal(OxyColors.Automatic, funcs[1].Color);
    }

    [Fact]
    public void InputSelector_StartsAtMiddleValuesAndMovesTheOtherInputsToValuesThatHaveRuns()
    {
        var inputs = Inputs();
        // A's middle value 3 has no run with B's middle value 20: A goes to the nearer lower value.
        Assert.Equal(new[] { 2.0, 20 }, inputs.Select(i => i.CurrentValue));
        // With A at 3, only B=10 has a run, so B moves from 20 to 10.
        inputs[0].Select(3);
        Assert.Equal(new[] { 3.0, 10 }, inputs.Select(i => i.CurrentValue));
        // Back at B=20, A=3 has no run again, so A falls to 2, the next lower value that has one.
        inputs[1].Select(20);
        Assert.Equal(new[] { 2.0, 20 }, inputs.Select(i => i.CurrentValue));
    }

    [Fact]
    public void InputSelector_KeepsItsAxisOverAOneValueInputAndTakesLargerData()
    {
        var inputs = new SingleAxisInputSelector { ORData = Factory.createORData(Write("b.ors", "FULL_DATA\nNet Profit\nA|B\nS|S\n1|1|10\n2|2|10\n"), out _, out _) };
        Assert.Equal(0, inputs.SelectedAxisX); // B's one value is no axis
        inputs.ORData.Dispose();
        // Setting ORData again rebuilds the inputs from the new data: B, which held the one value
        // 10 before, now holds 10 and 20.
        inputs.ORData = _data;
        Assert.Equal(new[] { 10.0, 20 }, inputs[1].Values);
    }

    [Fact]
    public void FixInputRow_SelectsTheAppliedRunsValues()
    {
        var inputs = Inputs();
        for (int i = 0; i < inputs.Count; i++) // as Chart2DViewModel.FixInputRow(6)
            inputs[i].Select(_data.Input[6, i]);
        Assert.Equal(new[] { 4.0, 20 }, inputs.Select(i => i.CurrentValue));
    }

    [Theory]
    [InlineData(RegView2D.MultipleFunctions, "5 6 NaN 8|-5 -6 NaN -8")] // B held at 20: Net Profit and Drawdown over A
    [InlineData(RegView2D.SingleFunction, "1 2 3 4|5 6 NaN 8")] // Net Profit over A, one series per value of B
    public void SeriesOverTheXInput_TakeTheRowsOfTheHeldInputsAndFindTheGap(RegView2D view, string expected)
    {
        // The view model's data half, made without its constructor, which needs WPF.
        var model = (Chart2DViewModel)RuntimeHelpers.GetUninitializedObject(typeof(Chart2DViewModel));
        void Set(string field, object value) => typeof(Chart2DViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, value);
        // Two series fit both views, two functions in one and two values of B in the other; the
        // assertion reads these same objects, so fillActualSeries fills the series held in
        // _series.
        var series = Enumerable.Range(0, 2).Select(_ => new ValueSeria()).ToArray();
        Set("_data", _data);
        Set("_series", series);
        Set("_selectedSingleInput", 1);
        Set("<InputSelector>k__BackingField", Inputs());
        Set("<FuncSelector>k__BackingField", new FuncSelector { ORData = _data, RegViewType = view });
        typeof(Chart2DViewModel).GetMethod("fillActualSeries", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, null);
        Assert.Equal(expected, string.Join("|", series.Select(s => string.Join(" ", s.Values))));
        // The missing run puts the NaN into the B=20 series in both views, which sets the hollow
        // flag; data is still available because the other points exist.
        Assert.True(model.IsSelectedDataContainsHollow);
        Assert.True(model.IsSelectedDataAvailable);
    }

    [Fact]
    public void GapMessage_AskedAgainWhenTheInputsOrViewChangeNotTheFunctions()
    {
        // SelectedAxisX is fixed at 0, so two states made by this helper differ only in their
        // selector states.
        Chart2DState State(FuncSelector funcs, InputSelector inputs) => new Chart2DState { FuncSelectorState = funcs.State, InputSelectorState = inputs.State, SelectedAxisX = 0 };
        var funcs = Funcs();
        var inputs = Inputs();
        var last = State(funcs, inputs);
        funcs[0].IsVisible = false;
        // CompareFromMessage, which decides whether the gap message is asked again, ignores the
        // function change that the full Compare on the next line counts.
        Assert.True(last.CompareFromMessage(State(funcs, inputs)));
        Assert.False(last.Compare(State(funcs, inputs)));
        Assert.False(last.CompareFromMessage(new Chart2DState { FuncSelectorState = funcs.State, InputSelectorState = inputs.State, SelectedAxisX = 0, RegViewType = 1 }));
        // Moving B from 20 to 10 changes the input state, so the message is asked again.
        inputs[1].Select(10);
        Assert.False(last.CompareFromMessage(State(funcs, inputs)));
    }

    [Fact]
    public void Detach2D_SavedFunctionAndInputStatesRestoreTheChart()
    {
        // Chart2DState itself can't be read back here: its reading constructor names a WPF colour.
        var funcs = Funcs();
        var inputs = Inputs();
        funcs[1].IsVisible = false;
        funcs[0].Color = OxyColors.Green;
        // A stays at 2 because the run A=2, B=10 exists, so the restored selector must give (2,
        // 10) and not its starting (2, 20).
        inputs[1].Select(10);
        var (newFuncs, newInputs) = (Funcs(), Inputs());
        newInputs.Update(RoundTrip(inputs.State)); // as Chart2DViewModel.LoadState
        newFuncs.UpdateFromDefault(RoundTrip(funcs.State));
        Assert.Equal(new[] { true, false }, newFuncs.Select(f => f.IsVisible));
        Assert.Equal(OxyColors.Green, newFuncs[0].Color);
        Assert.Equal(new[] { 2.0, 10 }, newInputs.Select(i => i.CurrentValue));
    }

    [Fact]
    public void LightningChartLicence_Refuses()
    {
        // Failure is reported through IsError rather than as an exception, and the test needs
        // Activate to leave IsError set.
        LicenseLigtningChart.Instance.Activate();
        Assert.True(LicenseLigtningChart.Instance.IsError);
    }

    [Fact]
    public void Detach3D_SavedStateKeepsSelectionWaterLevelAndWireframe()
    {
        var saved = new Chart3DState { SelectedFuncIndex = 1, SelectedXAxis = 1, SelectedYAxis = 0, SelectedInputNamesXAxis = "B", SelectedInputNamesYAxis = "A", ShowWaterLevel = true, WaterLevelPosition = 250, ShowGrid = true };
        var state = RoundTrip(saved);
        Assert.Equal((1, 1, 0, "B", "A", true, 250, true), (state.SelectedFuncIndex, state.SelectedXAxis, state.SelectedYAxis, state.SelectedInputNamesXAxis, state.SelectedInputNamesYAxis, state.ShowWaterLevel, state.WaterLevelPosition, state.ShowGrid));
        // No surfaces were set, and the list reads back empty, not null, since Assert.Empty
        // rejects null.
        Assert.Empty(state.Surfaces);
        Assert.True(saved.Compare(state));
        state.ShowGrid = false;
        Assert.False(saved.Compare(state)); // the display flags count beside a surface list
    }

    [Fact]
    public void Detach3D_StateFileReadsOnlyTheStateTypes()
    {
        // Writes with a plain formatter but reads through Chart3DViewModel.StateBinder, so only
        // the binder decides which types come back: the 3D state and a list of input states pass,
        // while a FuncSelectorState does not.
        T Read<T>(object saved)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, saved);
            stream.Position = 0;
            return (T)new BinaryFormatter { Binder = new Chart3DViewModel.StateBinder() }.Deserialize(stream);
        }
        Assert.Equal(2, Read<Chart3DState>(new Chart3DState { SelectedFuncIndex = 2 }).SelectedFuncIndex);
        Assert.Equal(3, Read<List<InputInfoState>>(new List<InputInfoState> { new InputInfoState { MyIndex = 1, SelectedComboIndex = 3 } })[0].SelectedComboIndex);
        Assert.Throws<SerializationException>(() => Read<FuncSelectorState>(Funcs().State)); // a 2D chart's state
    }

    [Fact]
    public void OldViewer_FullRangeSpansEverySurface()
    {
        DataRange Range(double x1, double y1, double x2, double y2)
        {
            var range = new DataRange();
            range.resetMinMax();
            range.updateXYMinMax(x1, y1);
            range.updateXYMinMax(x2, y2);
            return range;
        }
        var full = Range(0, 0, 0, 0);
        // resetMinMax drops the (0, 0) that Range put in, so the union starts empty; the ranges x
        // 1..4, y 10..20 and x 2..6, y 5..15 then merge to x 1..6, y 5..20.
        full.resetMinMax();
        full.update(Range(1, 10, 4, 20));
        full.update(Range(2, 5, 6, 15));
        Assert.Equal((1.0, 6.0, 5.0, 20.0), (full.xMin, full.xMax, full.yMin, full.yMax));
        Assert.Equal(1, Range(3, 1, 3, 2).XRange); // a flat axis still scales
    }

    [Fact]
    public void Chart2D_UnboundGestureIsNotHandledAndHoverSkipsNonLineSeries()
    {
        var controller = new BrineLia.BrabevelWPF.Chart2DViewController();
        // Q is bound to nothing, so HandleGesture returns false, and the null view is never used
        // on that path.
        Assert.False(controller.HandleGesture(null, new OxyKeyGesture(OxyKey.Q), new OxyKeyEventArgs { Key = OxyKey.Q }));
        // The plot model's OxyPlot half, made without its own constructor, which needs WPF; the unrendered plot area holds (0, 0).
        var model = (OxyPlotExtensions.Model.ExtPlotModel)RuntimeHelpers.GetUninitializedObject(typeof(OxyPlotExtensions.Model.ExtPlotModel));
        // Only PlotModel's parameterless constructor runs on the uninitialized object, so Series
        // exists while ExtPlotModel's own fields keep their default values.
        typeof(PlotModel).GetConstructor(Type.EmptyTypes).Invoke(model, null);
        model.Series.Add(new OxyPlot.Series.ScatterSeries());
        Assert.Null(model.GetSeriesFromPoint(new ScreenPoint(0, 0)));
    }

    [Theory]
    [InlineData("_singleFuncDiapasonIndexStart", "ToolTipContentLower")]
    [InlineData("_singleFuncDiapasonIndexStop", "ToolTipContentHigher")]
    public void Chart2D_SwitchingToAnInputWithFewerValuesKeepsTheRangeSlidersInside(string field, string toolTip)
    {
        var model = (Chart2DViewModel)RuntimeHelpers.GetUninitializedObject(typeof(Chart2DViewModel));
        void Set(string name, object value) => typeof(Chart2DViewModel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, value);
        Set("_selectedSingleInput", 1);
        Set("<InputSelector>k__BackingField", Inputs());
        Set("<FuncSelector>k__BackingField", Funcs());
        Set("_singleFuncDiapasonIndexStop", 1);
        // B has only the indexes 0 and 1, so an index of 2 comes back to 1, whose value 20 the
        // tooltip shows; in the Start case Stop is also 1, so the clamped start does not pass it.
        Set(field, 2); // an index of input A (4 values) left on switching to B (2 values)
        typeof(Chart2DViewModel).GetMethod("onChangeInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, null);
        Assert.Equal("20", typeof(Chart2DViewModel).GetProperty(toolTip).GetValue(model));
    }
}
