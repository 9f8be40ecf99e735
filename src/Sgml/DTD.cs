using System.Runtime.InteropServices;

namespace Sgml
{
    #region DTD Classes


    public enum LiteralType
	{
		CDATA, 
		SDATA, 
		PI, 
	}

	/// <summary>
	/// And, Or and Sequence are the SGML connectors &amp;, | and , in a content model group.
	/// </summary>
	public enum GroupType
	{
		None,
		And,
		Or,
		Sequence
	}

	public enum Occurrence
	{
		Required,  // exactly 1
		Optional,  // zero or one
		/// <summary>
		/// Written as * in a content model; OneOrMore is +.
		/// </summary>
		ZeroOrMore,
		OneOrMore
	}

	// sgm 8.6
	public enum DeclaredContent 
	{
		Default,
		CDATA,
		RCDATA,
		EMPTY
		// ANY means it is unspecified and therfore effectively CDATA		
	}

	public enum AttributePresence 
	{
		Default,
		Fixed,
		Required,
		Implied
	}
	// sgml 8.3
	public enum AttributeType
	{
		Default,
		CDATA, 
		ENTITY, 
		ENTITIES, 
		ID, 
		IDREF, 
		IDREFS, 
		NAME, 
		NAMES, 
		NMTOKEN, 
		NMTOKENS, 
		NUMBER, 
		NUMBERS, 
		NUTOKEN, 
		NUTOKENS, 
		NOTATION, 
		ENUMERATION,
	}
	#endregion


}
