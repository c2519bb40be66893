// Stand-in for the devtodev SDK (DevToDev.AccrualType): whether currency was earned or paid for; not devtodev's code.
namespace DevToDev {
	public enum AccrualType {
		EARNED,
		PAYMENT
	}
}
