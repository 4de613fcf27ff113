// Stand-in for the Welririx platform: the web controls of applet pages, rendered as plain HTML. Not the real product.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	internal interface IValueControl
	{
		string Bind { get; }

		bool IsReadOnly { get; }

		object GetValue();

		void SetValue(object value);

		bool ApplyPost(NameValueCollection posted);
	}

	public static class ValueFormat
	{
		public static string Format(object value)
		{
			if (value == null || value is DBNull)
			{
				return "";
			}
			if (value is bool)
			{
				return (bool)value ? "Y" : "N";
			}
			if (value is DateTime)
			{
				DateTime d = (DateTime)value;
				if (d == DateTime.MinValue)
				{
					return "";
				}
				return d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			}
			if (value is decimal)
			{
				return ((decimal)value).ToString("0.############", CultureInfo.InvariantCulture);
			}
			if (value is IFormattable && !(value is Enum))
			{
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			}
			return value.ToString();
		}

		internal static string Last(NameValueCollection posted, string name)
		{
			string[] values = posted.GetValues(name);
			return values == null || values.Length == 0 ? null : values[values.Length - 1];
		}
	}

	internal static class Html
	{
		public static string Enc(string text)
		{
			return (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		public static string Attr(string text)
		{
			return HttpUtility.HtmlAttributeEncode(text ?? "");
		}

		public static void RuleButton(HtmlTextWriter w, Control owner, string text, string rule, string source, IEnumerable<string> args, params KeyValuePair<string, string>[] values)
		{
			Page page = owner.Page as Page;
			string url = page != null ? page.ActionUrl(source, args, values) : "?source=" + HttpUtility.UrlEncode(source ?? "");
			w.Write("<button type=\"submit\" name=\"rule\" value=\"" + Attr(rule) + "\" formaction=\"" + Attr(url) + "\">" + Enc(text) + "</button>");
		}

		public static KeyValuePair<string, string> Pair(string name, string value)
		{
			return new KeyValuePair<string, string>(name, value);
		}

		public static void Input(HtmlTextWriter w, string name, string value, bool readOnly, bool enabled)
		{
			w.Write("<input type=\"text\" name=\"" + Attr(name) + "\" id=\"" + Attr(name) + "\" value=\"" + Attr(value) + "\""
				+ (readOnly ? " readonly=\"readonly\"" : "") + (enabled ? "" : " disabled=\"disabled\"") + " />");
		}

		public static void Check(HtmlTextWriter w, string name, bool isChecked, bool enabled)
		{
			w.Write("<input type=\"hidden\" name=\"" + Attr(name) + "\" value=\"N\" />");
			w.Write("<input type=\"checkbox\" name=\"" + Attr(name) + "\" value=\"Y\"" + (isChecked ? " checked=\"checked\"" : "") + (enabled ? "" : " disabled=\"disabled\"") + " />");
		}

		public static bool IsYes(string value)
		{
			string v = (value ?? "").Trim().ToUpperInvariant();
			return v == "Y" || v == "YES" || v == "TRUE" || v == "ON" || v == "1";
		}
	}

	public class TextBox : WebControl, IValueControl
	{
		public TextBox()
		{
			Text = "";
		}

		public virtual string Text { get; set; }

		public bool ReadOnly { get; set; }

		string IValueControl.Bind
		{
			get { return ValueBind; }
		}

		internal virtual string ValueBind
		{
			get { return null; }
		}

		bool IValueControl.IsReadOnly
		{
			get { return ReadOnly || !Enabled; }
		}

		object IValueControl.GetValue()
		{
			return Text;
		}

		void IValueControl.SetValue(object value)
		{
			Text = ValueFormat.Format(value);
		}

		bool IValueControl.ApplyPost(NameValueCollection posted)
		{
			string v = ValueFormat.Last(posted, ClientID);
			if (v == null)
			{
				return false;
			}
			Text = v;
			return true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			Html.Input(writer, ClientID, Text, ReadOnly, Enabled);
		}
	}

	public class EditBox : TextBox
	{
		public EditBox()
		{
			HasPopupButton = true;
		}

		public string Bind { get; set; }

		internal override string ValueBind
		{
			get { return Bind; }
		}

		public string PopupRule { get; set; }

		public bool HasPopupButton { get; set; }

		public bool Required { get; set; }

		public int EditAccessId { get; set; }

		public object Value
		{
			get { return Text; }
			set { Text = ValueFormat.Format(value); }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"editbox\">");
			base.Render(writer);
			if (!string.IsNullOrEmpty(PopupRule) && HasPopupButton && Enabled)
			{
				writer.Write(" ");
				Html.RuleButton(writer, this, "...", PopupRule, ClientID, null);
			}
			writer.Write("</span>");
		}
	}

	public class CheckBox : Control, IValueControl
	{
		public string Text { get; set; }

		public string Bind { get; set; }

		public bool Checked { get; set; }

		public bool ReadOnly { get; set; }

		bool IValueControl.IsReadOnly
		{
			get { return ReadOnly; }
		}

		object IValueControl.GetValue()
		{
			return Checked ? "Y" : "N";
		}

		void IValueControl.SetValue(object value)
		{
			Checked = value is bool ? (bool)value : Html.IsYes(ValueFormat.Format(value));
		}

		bool IValueControl.ApplyPost(NameValueCollection posted)
		{
			string v = ValueFormat.Last(posted, ClientID);
			if (v == null)
			{
				return false;
			}
			Checked = Html.IsYes(v);
			return true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<label class=\"checkbox\" id=\"" + Html.Attr(ClientID) + "_label\">");
			Html.Check(writer, ClientID, Checked, !ReadOnly);
			writer.Write(" " + Html.Enc(Text) + "</label>");
		}
	}

	public class ColorSelector : Control, IValueControl
	{
		public ColorSelector()
		{
			Value = "";
		}

		public string Value { get; set; }

		string IValueControl.Bind
		{
			get { return null; }
		}

		bool IValueControl.IsReadOnly
		{
			get { return false; }
		}

		object IValueControl.GetValue()
		{
			return Value;
		}

		void IValueControl.SetValue(object value)
		{
			Value = ValueFormat.Format(value);
		}

		bool IValueControl.ApplyPost(NameValueCollection posted)
		{
			string v = ValueFormat.Last(posted, ClientID);
			if (v == null)
			{
				return false;
			}
			Value = v;
			return true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			Html.Input(writer, ClientID, Value, false, true);
		}
	}

	public class Label : Control
	{
		public string Text { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"label\" id=\"" + Html.Attr(ClientID) + "\">" + Html.Enc(Text) + "</span>");
		}
	}

	public class Button : Control
	{
		public string Text { get; set; }

		public string Rule { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			Html.RuleButton(writer, this, string.IsNullOrEmpty(Text) ? ID : Text, Rule, ClientID, null);
		}
	}

	public class NavigationBar : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"navigationbar\" id=\"" + Html.Attr(ClientID) + "\">");
			RenderChildren(writer);
			writer.Write("</div>");
		}
	}

	public class GroupBox : Control
	{
		public string Text { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<fieldset class=\"groupbox\" id=\"" + Html.Attr(ClientID) + "\"><legend>" + Html.Enc(Text) + "</legend>");
			RenderChildren(writer);
			writer.Write("</fieldset>");
		}
	}

	public class Splitter : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"splitter\" id=\"" + Html.Attr(ClientID) + "\">");
			RenderChildren(writer);
			writer.Write("</div>");
		}
	}

	public class UserControlContainer : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"container\" id=\"" + Html.Attr(ClientID) + "\">");
			RenderChildren(writer);
			writer.Write("</div>");
		}
	}

	public class TabPane : Control, IValueControl
	{
		public string SelectedTabId { get; set; }

		internal IEnumerable<TabPage> Tabs
		{
			get { return Controls.OfType<TabPage>(); }
		}

		internal TabPage SelectedTab
		{
			get { return Tabs.FirstOrDefault(t => t.ID == SelectedTabId); }
		}

		string IValueControl.Bind
		{
			get { return null; }
		}

		bool IValueControl.IsReadOnly
		{
			get { return true; }
		}

		object IValueControl.GetValue()
		{
			TabPage tab = SelectedTab;
			return tab != null ? tab.Text : null;
		}

		void IValueControl.SetValue(object value)
		{
			string v = ValueFormat.Format(value);
			TabPage tab = Tabs.FirstOrDefault(t => t.Text == v || t.ID == v);
			if (tab != null)
			{
				SelectedTabId = tab.ID;
			}
		}

		bool IValueControl.ApplyPost(NameValueCollection posted)
		{
			string v = ValueFormat.Last(posted, ClientID);
			if (string.IsNullOrEmpty(v))
			{
				return false;
			}
			((IValueControl)this).SetValue(v);
			return true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"tabpane\" id=\"" + Html.Attr(ClientID) + "\">");
			TabPage selected = SelectedTab;
			writer.Write("<input type=\"hidden\" name=\"" + Html.Attr(ClientID) + "\" value=\"" + Html.Attr(selected != null ? selected.Text : "") + "\" />");
			writer.Write("<div class=\"tabs\">");
			foreach (TabPage tab in Tabs)
			{
				if (tab == selected)
				{
					writer.Write("<strong>");
				}
				Html.RuleButton(writer, this, tab.Text, tab.Rule, ClientID, new[] { tab.ID });
				if (tab == selected)
				{
					writer.Write("</strong>");
				}
				writer.Write(" ");
			}
			writer.Write("</div>");
			RenderChildren(writer);
			writer.Write("</div>");
		}
	}

	public class TabPage : Control
	{
		public string Text { get; set; }

		public string Rule { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			TabPane pane = Parent as TabPane;
			bool selected = pane != null && pane.SelectedTabId == ID;
			if (!HasControls())
			{
				return;
			}
			writer.Write("<fieldset class=\"tab" + (selected ? " selected" : "") + "\" id=\"" + Html.Attr(ClientID) + "\"><legend>" + Html.Enc(Text) + (selected ? " (selected)" : "") + "</legend>");
			RenderChildren(writer);
			writer.Write("</fieldset>");
		}
	}
}
