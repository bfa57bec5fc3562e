/*
 * The callback type that AppContext invokes with each received unsolicited message.
 */
namespace EI.Bea.Tuxedo.ATMI
{
	public delegate void UnsolicitedMessageHandler
	(
		AppContext appctxt,
		TypedBuffer tb,
		long flags
	);
}
