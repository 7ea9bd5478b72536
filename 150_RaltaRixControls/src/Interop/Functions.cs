using System;

namespace RaltaRix.Controls.Interop;

/// <summary>
/// Function codes and their descriptions.
/// </summary>
public static class Functions
{
	/// <summary>
	/// Constant.
	/// </summary>
	public const Int16 CONNECTPS=1;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short DISCONNECTPS=2;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short SENDKEY=3;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short WAIT=4;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short COPYPS=5;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short SEARCHPS=6;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYCURSORLOC=7;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short COPYPSTOSTR=8;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short SETSESSIONPARAMETERS=9;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYSESSIONS=10;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short RESERVE=11;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short RELEASE=12;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short COPYOIA=13;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYFIELDATTRIBUTE=14;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short COPYSTRTOPS=15;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short STORAGEMGR=17;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short PAUSE=18;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYSYSTEM=20;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short RESETSYSTEM=21;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYSESSIONSTATUS=22;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short STARTHOSTNOTIFICATION=23;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYHOSTUPDATE=24;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short STOPHOSTNOTIFICATION=25;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short SEARCHFIELD=30;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short FINDFIELDPOSITION=31;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short FINDFIELDLENGTH=32;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short COPYSTRINGTOFIELD=33;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short COPYFIELDTOSTRING=34;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short SETCURSOR=40;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short STARTCLOSEINTERCEPT=41;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYCLOSEINTERCEPT=42;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short STOPCLOSEINTERCEPT=43;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short STARTKSINTERCEPT=50;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short GETKEY=51;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short POSTINTERCEPTSTATUS=52;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short STOPKSINTERCEPT=53;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short LOCKPSAPI=60;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short LOCKWSAPI=61;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short SENDFILE=90;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short RECEIVEFILE=91;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short CONVERT=99;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short CONNECTWINDOWSERVICES=101;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short DISCONNECTWINDOWSERVICES=102;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYWINDOWCOORDINATES=103;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short WINDOWSTATUS=104;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short CHANGEPSNAME=105;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short CONNECTSTRFLDS =120;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short DISCONSTRFLDS =121;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short QUERYCOMMBUFSIZ =122;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short ALLOCCOMMBUFF =123;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short FREECOMMBUFF =124;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short GETREQUESTCOMP =125;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short READSTRFLDS =126;
	/// <summary>
	/// Constant.
	/// </summary>
	public const short WRITESTRFLDS =127;

	/// <summary>
	/// Returns a description given a function type.
	/// </summary>
	/// <param name="function">Function type.</param>
	/// <returns>Function description</returns>
	public static string GetFunctionDescription(Int16 function)
	{
		// Codes with no constant here, such as 16 or 19, fall through to the default. The
		// parameter is Int16, so a caller holding an int code has to cast it before calling.
		switch ( function )
		{
			// Every case label is a const, so two constants given the same value would stop this
			// switch from compiling. Const values are copied into calling assemblies at compile
			// time, so changing a number here also means rebuilding every caller that passes it.
			case CONNECTPS:
				return "Connect Presentation Space";
			case DISCONNECTPS:
				return "Disconnect Presentation Space";
			case SENDKEY:
				return "Send Key";
			case WAIT:
				return "Wait";
			case COPYPS:
				return "Copy Presentation Space";
			case SEARCHPS:
				return "Search Presentation Space";
			case QUERYCURSORLOC:
				return "Query Cursor Location";
			case COPYPSTOSTR:
				return "Copy Presentation Space To String";
			case SETSESSIONPARAMETERS:
				return "Set Session Parameters";
			case QUERYSESSIONS:
				return "Query Sessions";
			case RESERVE:
				return "Reserve";
			case RELEASE:
				return "Release";
			case COPYOIA:
				return "Copy OIA Information";
			case QUERYFIELDATTRIBUTE:
				return "Query Field Attribute";
			case COPYSTRTOPS:
				return "Copy String To Presentation Space";
			case STORAGEMGR:
				return "Storage Manager";
			case PAUSE:
				return "Pause";
			case QUERYSYSTEM:
				return "Query System";
			case RESETSYSTEM:
				return "Reset System";
			case QUERYSESSIONSTATUS:
				return "Query Session Status";
			case STARTHOSTNOTIFICATION:
				return "Start Host Notification";
			case QUERYHOSTUPDATE:
				return "Query Host Update";
			case STOPHOSTNOTIFICATION:
				return "Stop Host Notification";
			case SEARCHFIELD:
				return "Search Field";
			case FINDFIELDPOSITION:
				return "Find Field Position";
			case FINDFIELDLENGTH:
				return "Find Field Length";
			case COPYSTRINGTOFIELD:
				return "Copy String To Field";
			case COPYFIELDTOSTRING:
				return "Copy Field To String";
			case SETCURSOR:
				return "Set Cursor";
			case STARTCLOSEINTERCEPT:
				return "Start Close Intercept";
			case QUERYCLOSEINTERCEPT:
				return "Query Close Intercept";
			case STOPCLOSEINTERCEPT:
				return "Stop Close Intercept";
			case STARTKSINTERCEPT:
				return "Start Keystroke Intercept";
			case GETKEY:
				return "Get Key";
			case POSTINTERCEPTSTATUS:
				return "Post Intercept Status";
			case STOPKSINTERCEPT:
				return "Stop  Keystroke Intercept";
			// The two lock codes differ only in which API they lock: 60 covers the presentation
			// space API and 61 covers window services.
			case LOCKPSAPI:
				return "LockEx Presentation Space API";
			case LOCKWSAPI:
				return "LockEx Window Services API";
			case SENDFILE:
				return "Send File";
			case RECEIVEFILE:
				return "Receive File";
			case CONVERT:
				return "Convert Position or RowCol";
			case CONNECTWINDOWSERVICES:
				return "Connect Window Services";
			case DISCONNECTWINDOWSERVICES:
				return "Disconnect Window Services";
			// One code covers both querying and setting the window coordinates, so the description
			// names both actions. WINDOWSTATUS below follows the same pattern.
			case QUERYWINDOWCOORDINATES:
				return "Query or Set Window Coordinates";
			case WINDOWSTATUS:
				return "Query or Set Window Status";
			case CHANGEPSNAME:
				return "Change Presentation Space Name";
			// Codes 120 to 127 form one contiguous block for structured fields and communications
			// buffers. A constant added to this block gets no description until a matching case is
			// added here.
			case CONNECTSTRFLDS:
				return "Connect Structured Fields";
			case DISCONSTRFLDS:
				return "Disconnect Structured Fields";
			case QUERYCOMMBUFSIZ:
				return "Query Communications Buffer Size";
			case ALLOCCOMMBUFF:
				return " Allocate Communications Buffer";
			case FREECOMMBUFF:
				return "Free Communications Buffer";
			case GETREQUESTCOMP:
				return "Get Request Completion";
			case READSTRFLDS:
				return "Read Structured Fields";
			case WRITESTRFLDS:
				return "Write Structured Fields";
			// An unknown code, including a negative value or a number between two defined codes,
			// returns null instead of throwing. Callers must check for null before they display or
			// concatenate the result.
			default:
				return null;
		}
	}
}
