// Stand-in for the Yandex AppMetrica plugin (YandexAppMetricaRevenue): a real-money payment to report; not Yandex's code.
public class YandexAppMetricaRevenue {
	private readonly double price;
	private readonly string currency;

	public string Payload { get; set; }
	public string ProductID { get; set; }

	public YandexAppMetricaRevenue(double price, string currency) {
		this.price = price;
		this.currency = currency;
	}

	public override string ToString() {
		return ProductID + ", " + price + " " + currency + ", payload " + Payload;
	}
}
