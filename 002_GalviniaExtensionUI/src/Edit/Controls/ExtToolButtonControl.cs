/*
 * Renders a div-based tool button with an image and two shortened text lines, and posts back to
 * the server when clicked. OnInit registers a page-load script that passes the client ID and three
 * CSS classes to a client-side initializer. OnPreRender builds the image and text panels,
 * registers the page's postback script through reflection, and wires the mouse handlers.
 * AddAttributesToRender writes an onclick postback reference. On postback the page calls
 * RaisePostBackEvent, which fires Click, then Command, and Command also bubbles to parent
 * controls. All text, image and CSS settings are stored in view state, so they survive postbacks.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.ClientScript;
using EPiServer.ClientScript.Events;
using Galvinia.Extension.Common;
using System.Reflection;

namespace Galvinia.Extension.UI.Edit.Controls
{
	[ToolboxData( "<{0}:ExtToolButtonControl runat=server></{0}:ExtToolButtonControl>" )]
	public class ExtToolButtonControl : WebControl, IPostBackEventHandler
	{
		/// <summary>
		/// Key objects under which handlers are stored in the control's shared Events list; they
		/// are never compared by value, only by reference.
		/// </summary>
		private static readonly object EventClick = new object();

		private static readonly object EventCommand = new object();

		/// <summary>
		/// Occurs when the <see cref="ExtToolButtonControl"/> is clicked.
		/// </summary>
		public event EventHandler Click
		{
			add { Events.AddHandler( EventClick, value ); }
			remove { Events.RemoveHandler( EventClick, value ); }
		}
		
		/// <summary>
		/// Occurs when the <see cref="ExtToolButtonControl"/> is clicked.
		/// </summary>
		public event CommandEventHandler Command
		{
			add { Events.AddHandler( EventCommand, value ); }
			remove { Events.RemoveHandler( EventCommand, value ); }
		}

		public ExtToolButtonControl() : base( HtmlTextWriterTag.Div ) { }

		/// <summary>
		/// Fires the Click event for the current page.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected virtual void OnClick( EventArgs e )
		{
			// The combined delegate stored under the key, or null when nothing has subscribed, in
			// which case nothing is invoked.
			EventHandler handler = (EventHandler)Events[ EventClick ];
			if ( handler != null )
				handler( this, e );
		}

		/// <summary>
		/// Fires the Command event for the current page.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected virtual void OnCommand( CommandEventArgs e )
		{
			CommandEventHandler handler = (CommandEventHandler)Events[ EventCommand ];
			if ( handler != null )
				handler( this, e );
			// Bubbling runs even when this control has no Command handler, so a containing control
			// such as a repeater can react to CommandName and CommandArgument.
			RaiseBubbleEvent( this, e );
		}

		/// <summary>
		/// Raises the Click and Command events when the <see cref="ExtToolButtonControl"/> posts back.
		/// </summary>
		/// <param name="eventArgument">The argument that posted back.</param>
		protected virtual void RaisePostBackEvent(string eventArgument)
		{
			// The postback argument is ignored. Click always fires before Command, and Command
			// carries the view-state CommandName and CommandArgument, which are empty strings when
			// unset.
			OnClick( EventArgs.Empty );
			OnCommand( new CommandEventArgs( CommandName, CommandArgument ) );
		}
		

		/// <summary>
		/// The explicit interface member forwards to the protected virtual method, so subclasses
		/// can change postback handling by overriding it.
		/// </summary>
		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			RaisePostBackEvent(eventArgument);
		}

		public string CommandArgument
		{
			// Returns an empty string when nothing is stored or the stored value is not a string.
			get { return ViewState[ "CommandArgument" ] as string ?? string.Empty; }
			set { ViewState[ "CommandArgument" ] = value; }
		}

		public string CommandName
		{
			get { return ViewState[ "CommandName" ] as string ?? string.Empty; }
			set { ViewState[ "CommandName" ] = value; }
		}

		public string NameText
		{
			get
			{
				string value = (string)ViewState["NameText"];
				return value == null ? String.Empty : value;
			}
			set
			{
				ViewState["NameText"] = value;
			}
		}

		public string DescriptionText
		{
			get
			{
				string value = (string)ViewState["DescriptionText"];
				return value == null ? String.Empty : value;
			}
			set
			{
				ViewState["DescriptionText"] = value;
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Init"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );

			// Doubled braces escape the literal braces in string.Format. The result is a function
			// literal that calls Initialize with the client ID, the normal CSS class, the hover
			// class and the mouse-down class, in that order.
			var script = string.Format( "function(){{Extension.ToolButtonControl.Initialize(\"{0}\", \"{1}\", \"{2}\", \"{3}\");}}"
										, ClientID
										, CssClass
										, CssClassMouseHover
										, CssClassMouseDown );

			// Wraps the script as a page-load listener, so the client initializer runs only once
			// the browser has loaded the page.
			var buttonInit = new CustomEvent( EventType.OnPageLoad, script );

			EPiServer.ClientScript.ScriptManager.Current.AddEventListener( Page, buttonInit );
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnPreRender( EventArgs e )
		{
			// The child panels are built at pre-render, so they reflect property values as they
			// stand after postback events have been handled.
			var imageContainer = new Panel();
			imageContainer.CssClass = CssClassImageContainer;
			var image = new System.Web.UI.WebControls.Image();
			image.CssClass = CssClassImage;
			image.ImageUrl = ImageUrl;
			var textContainer = new Panel();
			textContainer.CssClass = CssClassTextContainer;

			var name = new Panel();
			name.CssClass = CssClassName;
			var nameText = new Literal();
			// Name and description both go through ToShorten(30, true) and then ToHtmlEncoded
			// before reaching the Literal, which writes its Text as given.
			nameText.Text = NameText.ToShorten( 30, true ).ToHtmlEncoded();
			name.Controls.Add( nameText );

			var description = new Panel();
			description.CssClass = CssClassDescription;
			var descriptionText = new Literal();
			descriptionText.Text = DescriptionText.ToShorten( 30, true ).ToHtmlEncoded();
			description.Controls.Add( descriptionText );

			imageContainer.Controls.Add( image );
			textContainer.Controls.Add( name );
			textContainer.Controls.Add( description );
			// The tooltip uses the full, unshortened texts, for example "Save (Stores the page)".
			// With both texts empty it becomes " ()".
			ToolTip = string.Format( "{0} ({1})", NameText, DescriptionText );

			this.Controls.Add( imageContainer );
			this.Controls.Add( textContainer );

			// Calls the page's non-public RegisterPostBackScript by reflection, so the client
			// postback function is emitted even though this control renders no ordinary postback
			// element. It is skipped silently when the method is not found, and also for disabled
			// buttons.
			if( Page != null && Enabled )
			{
				Type pageType = typeof( Page );
				MethodInfo mi = pageType.GetMethod( "RegisterPostBackScript", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.CreateInstance );

				if( mi != null )
					mi.Invoke( Page, null );
			}
			// Client handlers for the hover and pressed states; the matching CSS classes were
			// handed to the client in OnInit.
			Attributes["onmouseover"] = "Extension.ToolButtonControl.MouseOver(this)";
			Attributes["onmouseout"] = "Extension.ToolButtonControl.MouseOut(this)";
			Attributes["onmousedown"] = "Extension.ToolButtonControl.MouseDown(this)";


			base.OnPreRender( e );
		}

		/// <summary>
		/// Specialized code invoke __doPost.
		/// </summary>
		/// <returns>PostBackOptions (ClientScriptMananger.GetPostBackEventReference).</returns>
		protected virtual PostBackOptions GetPostBackOptions()
		{
			// The argument is empty because RaisePostBackEvent ignores it.
			// RequiresJavaScriptProtocol is false so the reference is plain script that fits an
			// onclick attribute rather than a "javascript:" URL.
			return new PostBackOptions(this, string.Empty) { RequiresJavaScriptProtocol = false };
		}

		protected override void AddAttributesToRender( System.Web.UI.HtmlTextWriter writer )
		{
			// Enabled is only this control's own flag, while IsEnabled is also false when a parent
			// is disabled. This branch marks a button that is disabled only through a parent.
			bool enabled = IsEnabled;
			if( Enabled && !enabled )
				writer.AddAttribute( HtmlTextWriterAttribute.Disabled, "disabled" );
			base.AddAttributesToRender( writer );

			// Only an effectively enabled button inside a page gets an onclick handler; otherwise
			// clicking does nothing on the client.
			if( enabled && Page != null )
			{
				PostBackOptions postBackOptions = GetPostBackOptions();
				string postBackRef = null;
				// Passing true registers the reference for event validation, so the postback this
				// control raises is accepted.
				if( postBackOptions != null )
					postBackRef = Page.ClientScript.GetPostBackEventReference( postBackOptions, true );
				// Falls back to a no-op script when a subclass returns null options or no
				// reference is produced.
				if( string.IsNullOrEmpty( postBackRef ) )
					postBackRef = "javascript:void(0)";

				writer.AddAttribute( HtmlTextWriterAttribute.Onclick, postBackRef );
			}
		}


		public string ImageUrl
		{
			get { return ( ViewState[ "ImageUrl" ] ?? string.Empty ) as string; }
			set { ViewState[ "ImageUrl" ] = value; }
		}

		public string CssClassMouseHover
		{
			get { return ( ViewState[ "CssClassMouseHover" ] ?? string.Empty ) as string; }
			set { ViewState[ "CssClassMouseHover" ] = value; }
		}

		public string CssClassMouseDown
		{
			get { return ( ViewState[ "CssClassMouseDown" ] ?? string.Empty ) as string; }
			set { ViewState[ "CssClassMouseDown" ] = value; }
		}

		public string CssClassImageContainer
		{
			get { return ( ViewState[ "CssClassImageContainer" ] ?? string.Empty ) as string; }
			set { ViewState[ "CssClassImageContainer" ] = value; }
		}

		public string CssClassTextContainer
		{
			get { return ( ViewState[ "CssClassTextContainer" ] ?? string.Empty ) as string; }
			set { ViewState[ "CssClassTextContainer" ] = value; }
		}

		public string CssClassImage
		{
			get { return ( ViewState[ "CssClassImage" ] ?? string.Empty ) as string; }
			set { ViewState[ "CssClassImage" ] = value; }
		}

		public string CssClassName
		{
			get { return ( ViewState[ "CssClassName" ] ?? string.Empty ) as string; }
			set { ViewState[ "CssClassName" ] = value; }
		}

		public string CssClassDescription
		{
			get { return ( ViewState[ "CssClassDescription" ] ?? string.Empty ) as string; }
			set { ViewState[ "CssClassDescription" ] = value; }
		}
	}
}
