// AutomationPanel.Panels.Chart: the chart panels' assembly, which PanelSelect loads by name beside the exe.
// It holds no panel here: no job of this program needs one.
[assembly: System.Reflection.AssemblyTitle("AutomationPanel.Panels.Chart")]
