/*
 * Presents a Reflection2007DotNetSession as a NativeScreen by forwarding screen text, cursor and
 * field queries, and text writes, to that session, which holds all the state.
 */
using RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.DotNet;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;


namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.DotNet
{
	public class Reflection2007DotNetScreen : Adapters.Text.NativeClasses.NativeScreen
	{

		/// <summary>
		/// The same session handed to the base constructor; every override delegates to it.
		/// </summary>
		private Reflection2007DotNetSession mReflection2007DotNetSession;

		public Reflection2007DotNetScreen(Reflection2007DotNetSession session) : base (session)
		{
			mReflection2007DotNetSession = session;
            // Assigned after the base constructor has run, so this overwrites any value set there,
            // and every instance starts with runtime field validation off.
            mDoRuntimeFieldValidation = false;
        }

		public override string GetScreenText() 
		{
			return mReflection2007DotNetSession.GetScreenText();
		}

        public override void SetCursorPosition(int position)
		{
			mReflection2007DotNetSession.SetCursorPosition(position);        
		}

        public override void CopyTextToScreen(int position, string text)
		{
			mReflection2007DotNetSession.CopyTextToScreen(position, text);
		}

        public override int GetCursorPosition()
		{
			return mReflection2007DotNetSession.GetCursorPosition();
		}

		public override FieldCollection QueryFields() 
		{
			return mReflection2007DotNetSession.QueryFields();
		}
	}
}
