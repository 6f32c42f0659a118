/*
 * Places a WebView2 controller in a WPF layout by creating a plain child window and parenting the
 * controller to it. BuildWindowCore publishes the window handle through a task that
 * EnsureCoreWebView2Async awaits before it creates the controller. DestroyWindowCore closes the
 * controller and clears the handle. UpdateController keeps the controller's size and visibility in
 * step with the host.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using Drawing = System.Drawing;

namespace BrinoLio;

sealed class LiveWebView : HwndHost
{
	private CoreWebView2Controller? controller;
	/// <summary>
	/// Completes with the child handle once the window exists. Continuations run asynchronously, so
	/// awaiting code never runs inside the call that sets the result.
	/// </summary>
	private readonly TaskCompletionSource<IntPtr> ready =
		new(TaskCreationOptions.RunContinuationsAsynchronously);
	private IntPtr child;
	/// <summary>
	/// Holds the zoom requested before a controller exists; it is applied when one is created.
	/// </summary>
	private double zoomFactor = 1;

	public event EventHandler<CoreWebView2AcceleratorKeyPressedEventArgs>? AcceleratorKeyPressed;

	public LiveWebView()
	{
		Focusable = true;
		IsVisibleChanged += (_, _) => UpdateController();
		Loaded += (_, _) => UpdateController();
		SizeChanged += (_, _) => UpdateController();
	}

	public CoreWebView2? CoreWebView2 => controller?.CoreWebView2;

	public Uri? Source => Uri.TryCreate(controller?.CoreWebView2.Source, UriKind.Absolute, out var source) ? source : null;

	public double ZoomFactor
	{
		get => controller?.ZoomFactor ?? zoomFactor;
		set { zoomFactor = value; if (controller != null) controller.ZoomFactor = value; }
	}

	public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
	{
		var handle = await ready.Task;
		// A changed or cleared handle means the window was destroyed, or rebuilt, in the meantime.
		// Because ready keeps the first handle, a rebuilt host also fails here.
		if (child != handle) throw new ObjectDisposedException(nameof(LiveWebView));
		var created = await environment.CreateCoreWebView2ControllerAsync(handle);
		// Controller creation is awaited, so the window may have gone meanwhile; the new
		// controller is then closed rather than kept on a dead handle.
		if (child != handle) { created.Close(); throw new ObjectDisposedException(nameof(LiveWebView)); }
		controller = created;
		controller.DefaultBackgroundColor = Drawing.Color.White;
		controller.ZoomFactor = zoomFactor;
		controller.AcceleratorKeyPressed += (_, args) =>
			AcceleratorKeyPressed?.Invoke(this, args);
		controller.MoveFocusRequested += (_, args) =>
		{
			// Only Tab-driven focus exits are passed to WPF. Next maps to forward traversal and
			// anything else to backward.
			if (args.Reason == CoreWebView2MoveFocusReason.Programmatic) return;
			var direction = args.Reason == CoreWebView2MoveFocusReason.Next
				? FocusNavigationDirection.Next : FocusNavigationDirection.Previous;
			args.Handled = MoveFocus(new TraversalRequest(direction));
		};
		UpdateController();
	}

	public void NavigateToString(string html) => CoreWebView2!.NavigateToString(html);
	public void GoBack() => CoreWebView2!.GoBack();
	public void GoForward() => CoreWebView2!.GoForward();
	public void Reload() => CoreWebView2!.Reload();

	protected override HandleRef BuildWindowCore(HandleRef parent)
	{
		// WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS | WS_CLIPCHILDREN
		child = CreateWindowEx(0, "STATIC", null,
			0x56000000,
			0, 0, 1, 1, parent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
		if (child == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
		ready.TrySetResult(child);
		return new HandleRef(this, child);
	}

	protected override void DestroyWindowCore(HandleRef hwnd)
	{
		controller?.Close();
		controller = null;
		child = IntPtr.Zero;
		// Cancels a caller still waiting for the first window. If the task already holds a handle,
		// this has no effect.
		ready.TrySetCanceled();
		DestroyWindow(hwnd.Handle);
	}

	protected override void OnWindowPositionChanged(Rect bounds)
	{
		base.OnWindowPositionChanged(bounds);
		UpdateController();
	}

	protected override bool TabIntoCore(TraversalRequest request)
	{
		if (controller == null || !IsVisible) return false;
		// A request for Last enters the page backward, and every other direction enters it
		// forward.
		controller.MoveFocus(request.FocusNavigationDirection == FocusNavigationDirection.Last
			? CoreWebView2MoveFocusReason.Previous : CoreWebView2MoveFocusReason.Next);
		return true;
	}

	private void UpdateController()
	{
		if (controller == null || child == IntPtr.Zero || !GetClientRect(child, out var rect)) return;
		// The controller is shown only while the host is visible and attached to a presentation
		// source.
		var visible = IsVisible && PresentationSource.FromVisual(this) != null;
		// Bounds are relative to the child window, so the origin is 0,0 and the client rect's
		// right and bottom give the size.
		controller.Bounds = new Drawing.Rectangle(0, 0, rect.Right, rect.Bottom);
		controller.IsVisible = visible;
		if (visible) controller.NotifyParentWindowPositionChanged();
	}

	[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern IntPtr CreateWindowEx(int exStyle, string className, string? windowName, int style,
		int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr module, IntPtr parameter);
	[DllImport("user32.dll")] private static extern bool DestroyWindow(IntPtr window);
	[DllImport("user32.dll")] private static extern bool GetClientRect(IntPtr window, out ClientRect bounds);
	[StructLayout(LayoutKind.Sequential)] private struct ClientRect
	{ public int Left, Top, Right, Bottom; }
}
