/*
 * A Blazor component that keeps a JavaScript rich-text composer in step with a bound Value, which
 * holds Markdown or HTML depending on OutputFormat. The composer itself works in HTML.
 * ToEditorHtml converts Value into HTML before it is sent to JS, and OnComposerInput converts the
 * composer's HTML back when Markdown output is chosen. Source mode lets the user edit Markdown
 * text, which ApplySourceText converts to the output format, stores in Value and pushes to the
 * composer. _lastSyncedValue records what the composer last received or produced, so
 * OnAfterRenderAsync only pushes a Value the parent has changed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using Microsoft.JSInterop;
using SELVILOR.MuiBlazor;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace SELVILOR.MuiBlazor.Markdown
{
	public partial class MarkdownEditor : MuiComponentsBase, IAsyncDisposable
	{
		[Parameter] public string Label { get; set; } = "Message";
		[Parameter] public string Placeholder { get; set; } = "Write a message...";
		[Parameter] public int Rows { get; set; } = 8;
		[Parameter] public bool Dense { get; set; } = false;
		[Parameter] public Variant? Variant { get; set; } = null;
		[Parameter] public bool Disabled { get; set; } = false;
		[Parameter] public bool ReadOnly { get; set; } = false;
		[Parameter] public MarkdownOutputFormat OutputFormat { get; set; } = MarkdownOutputFormat.Markdown;
		[Parameter] public bool SubmitOnEnter { get; set; } = false;
		[Parameter] public EventCallback OnSubmit { get; set; }
		[Parameter] public string Value { get; set; } = null;
		[Parameter] public EventCallback<string> ValueChanged { get; set; }
		[Parameter] public bool ShowSourceToggle { get; set; } = true;

		[Inject] private IJSRuntime JsRuntime { get; set; }

		/// <summary>
		/// The Guid suffix gives each instance its own id.
		/// </summary>
		private readonly string _componentId = $"wf-mui-rtf-{Guid.NewGuid()}";
		private bool _hasValue = false;
		private bool _sourceMode = false;
		private bool _submitMode = false;
		private string _sourceText;
		private readonly HashSet<string> _activeFormats = new HashSet<string>();
		private ElementReference _editorRef;
		private IJSObjectReference _module;
		private DotNetObjectReference<MarkdownEditor> _dotNetRef;
		/// <summary>
		/// Every path that writes Value from inside the component also sets this field. Without
		/// that, the next render would see a difference and push the same content back into the
		/// composer.
		/// </summary>
		private string _lastSyncedValue;
		private const string JsModulePath = "./_content/SELVILOR.MuiBlazor.Markdown/markdown.js";

		private string Classname =>
			ClassBuilder.Create("wf-mui-markdown-editor")
				.AddClass($"wf-mui-markdown-variant-{(Variant == null ? Theme.LayoutProperties.DefaultVariant : Variant).ToString().ToLower()}")
				.AddClass("dense", Dense)
				.AddClass("hasValue", _hasValue)
				.AddClass("submit-on-enter", SubmitOnEnter && !Disabled && !ReadOnly && !_sourceMode)
				.AddClass(Class, !string.IsNullOrWhiteSpace(Class))
				.Build();

		protected override void OnParametersSet()
		{
			_hasValue = !string.IsNullOrWhiteSpace(Value);
			// This check leaves out source mode. ToggleSource recomputes the flag with that check,
			// and the flag reaches JS only through initComposer on the first render.
			_submitMode = SubmitOnEnter && !Disabled && !ReadOnly;
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// The module is imported on the first render pass and reused after that.
			if (_module == null)
			{
				_module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", JsModulePath);
			}

			if (firstRender)
			{
				_dotNetRef = DotNetObjectReference.Create(this);
				// Passing the .NET reference lets the JS side call the JSInvokable methods. The
				// early return skips the diff check, because the composer has just received Value.
				await _module.InvokeVoidAsync("initComposer", _editorRef, _dotNetRef, ToEditorHtml(Value), _submitMode);
				_lastSyncedValue = Value;
				return;
			}

			// Only call into JS when the external Value actually differs.
			if (Value != _lastSyncedValue)
			{
				await _module.InvokeVoidAsync("setHtml", _editorRef, ToEditorHtml(Value));
				_lastSyncedValue = Value;
			}
		}

		[JSInvokable]
		public Task OnSubmitRequested()
		{
			// Ignored while the editor is disabled/read-only or while source view is active.
			if (!SubmitOnEnter || Disabled || ReadOnly || _sourceMode || !OnSubmit.HasDelegate)
			{
				return Task.CompletedTask;
			}

			return OnSubmit.InvokeAsync();
		}

		[JSInvokable]
		public async Task OnComposerInput(string html)
		{
			// The composer DOM is HTML. Convert on the way out only if the consumer wants Markdown.
			var converted = (OutputFormat == MarkdownOutputFormat.Markdown) ? HtmlToMarkdownConverter.Convert(html) : html;

			Value = converted;
			// This is set before ValueChanged fires, so when the parent re-renders with the same
			// string, OnAfterRenderAsync does not call setHtml.
			_lastSyncedValue = converted;
			_hasValue = !string.IsNullOrWhiteSpace(converted);
			await ValueChanged.InvokeAsync(converted);
			StateHasChanged();
		}

		internal string ToSourceText(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			// The source text is always Markdown. A Markdown Value is used as is, and an HTML
			// Value is converted.
			return (OutputFormat == MarkdownOutputFormat.Markdown) ? value : HtmlToMarkdownConverter.Convert(value);
		}

		internal string FromSourceText(string source)
		{
			if (string.IsNullOrEmpty(source))
			{
				return string.Empty;
			}

			// This is the inverse of ToSourceText: the edited Markdown becomes HTML only when HTML
			// output is wanted.
			return (OutputFormat == MarkdownOutputFormat.Markdown) ? source : MarkdownToHtmlConverter.ToHtml(source);
		}

		private async Task ToggleSource()
		{
			_sourceMode = !_sourceMode;
			// While source mode is on, submit-on-Enter is off.
			_submitMode = SubmitOnEnter && !Disabled && !ReadOnly && !_sourceMode;

			if (_sourceMode)
			{
				// Derive the source text from the bound Value.
				_sourceText = ToSourceText(Value);
			}
			else
			{
				// Coming back out of source mode, push the (possibly edited) source text back into the composer.
				await ApplySourceText(_sourceText);
			}

			StateHasChanged();
		}

		private async Task OnSourceInput(ChangeEventArgs e)
		{
			// A null event value becomes null here, which FromSourceText turns into an empty
			// string.
			_sourceText = e.Value?.ToString();
			await ApplySourceText(_sourceText);
		}

		private async Task ApplySourceText(string source)
		{
			// An empty or null source yields an empty string, which clears both Value and the
			// composer.
			var output = FromSourceText(source);
			Value = output;
			_lastSyncedValue = output;
			_hasValue = !string.IsNullOrWhiteSpace(output);

			// Before the first render has imported the module, the JS call is skipped.
			if (_module != null)
			{
				await _module.InvokeVoidAsync("setHtml", _editorRef, ToEditorHtml(output));
			}

			await ValueChanged.InvokeAsync(output);
		}

		internal string ToEditorHtml(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			return (OutputFormat == MarkdownOutputFormat.Markdown) ? MarkdownToHtmlConverter.ToHtml(value) : value;
		}

		/// <summary>
		/// Returns the CSS class applied to a toolbar button when the caret is inside the matching format.
		/// </summary>
		public string GetFormatClass(string format)
		{
			return _activeFormats.Contains(format) ? "wf-mui-md-format-active" : null;
		}

		[JSInvokable]
		public Task OnActiveFormatsChanged(string[] formats)
		{
			if (UpdateActiveFormats(formats))
			{
				// InvokeAsync dispatches the re-render onto the renderer's context, since this
				// call comes from JS. The component only re-renders when the set actually changed.
				return InvokeAsync(StateHasChanged);
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Replaces the current set of active format names with the supplied one. Returns true if the set changed.
		/// </summary>
		internal bool UpdateActiveFormats(string[] formats)
		{
			if (formats == null)
			{
				return false;
			}

			// Null entries are dropped and duplicates collapse, so ["bold", null, "bold"] becomes
			// {"bold"}.
			var next = new HashSet<string>(formats.Where(f => f != null));
			if (next.SetEquals(_activeFormats))
			{
				return false;
			}

			// The set is readonly, so its contents are replaced in place.
			_activeFormats.Clear();
			foreach (var f in next)
			{
				_activeFormats.Add(f);
			}

			return true;
		}

		async Task ApplyAsync(string action)
		{
			// Toolbar actions are ignored while the editor is disabled or read-only, or before the
			// module has loaded.
			if (Disabled || ReadOnly || _module == null)
			{
				return;
			}

			await _module.InvokeVoidAsync("apply", _editorRef, action);
		}

		public async ValueTask DisposeAsync()
		{
			// This releases the reference handed to JS by initComposer. It is still null if the
			// first render never completed.
			_dotNetRef?.Dispose();

			if (_module != null)
			{
				await _module.DisposeAsync();
			}

			GC.SuppressFinalize(this);
		}
	}
}
