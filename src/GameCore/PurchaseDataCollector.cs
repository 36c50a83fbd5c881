/*
 * Loads the gold product catalogue from the game server, groups its items into lists keyed by
 * currency, and then asks the in-app billing module for store prices to attach to each product id.
 * Update polls every 60 seconds while no product data is held and the billing module is awake.
 * CollectData starts the ProcessRequest coroutine, which rebuilds product_pool and data and hands
 * the product ids to IABModule.RequestProductData with DrawPurchaseList as the callback. That
 * callback fills the prices and the shared static currency code, which GetProductList and
 * TrackData depend on. The second namespace packs a Google purchase into a '#'-separated string
 * and reads it back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using GameCore.Net;
using GameCore.Data;
using GameCore.Tools;
using Prime31;

namespace GameCore {

	public class PurchaseDataCollector : MonoBehaviour {

		/// <summary>
		/// Set in Awake, so the static accessors return null or do nothing until a component has
		/// awakened; a later component replaces an earlier one.
		/// </summary>
		static PurchaseDataCollector instance = null;
		/// <summary>
		/// Per-product store price, keyed by product id in data; price_string formats the micros
		/// amount, or the raw store string, with the currency.
		/// </summary>
		public class ProductData {
			public string price_string {
				get { return GetPriceString(cur_code, value, micros); }
			}
			public float price;
			public string cur_code;
			public string value;
			public long micros;
			/// <summary>
			/// Shared by every ProductData and taken from the first store product;
			/// GetProductListInternal and TrackData treat null as prices not yet known.
			/// </summary>
			public static string currency_code = null;
		}
		public class ProductList {
			public List<string> currency;
			public List<UI.Gold.UIGold.PanelData_Price> data;
			public bool is_default;
		}
		public class ProductListPool {
			public List<ProductList> lists;
		}

		/// <summary>
		/// The timer starts at 0, so the first Update after the billing module wakes requests data
		/// at once; after that, requests repeat every update_interval seconds.
		/// </summary>
		float update_timer   = 0.0f;
		float update_interval= 60.0f;

		ProductListPool product_pool			   = new ProductListPool();
		Dictionary<string, ProductData> data       = new Dictionary<string, ProductData>();
		List<IAPProduct> product_data_raw = null;

		private void Awake() {
			instance = this;
		}

		private void Update() {
			if (!IABModule.is_awaken)
				return;
			// Polling stops once ProcessRequest has filled data from the server, even before store
			// prices arrive; it resumes if DrawPurchaseList removes every entry.
			if (data == null || data.Count <= 0) {
				update_timer -= Time.deltaTime;
				if (update_timer < 0.0f) {
					Debug.LogFormat("PDC Update: data = {0}, count = {1}", data == null ? "null" : "blob", data == null ? 0 : data.Count);
					update_timer += update_interval;
					CollectData();
				}
			}
		}

		public static List<UI.Gold.UIGold.PanelData_Price> GetProductList() {
			if (instance != null)
				return instance.GetProductListInternal();
			else
				return null;
		}

		private List<UI.Gold.UIGold.PanelData_Price> GetProductListInternal() {
			if (product_pool == null || product_pool.lists == null) {
				Log.Write("Ошибка получения информации о товарах");
				return null;
			}
			ProductList _default = null;
			// Returns the first list with a currency entry that contains currency_code. If none
			// matches, the loop runs to the end, so the fallback is the last list flagged default.
			foreach (ProductList plist in product_pool.lists) {
				if(plist.is_default)
					_default = plist;
				if (ProductData.currency_code != null) {
					foreach (string c in plist.currency) {
						if (c.IndexOf(ProductData.currency_code) >= 0) {
							Debug.Log("PDC found correct list");
							return plist.data;
						}
					}
				}
			}
			Debug.Log("PDC return default list");
			return _default != null ? _default.data : null;
		}

		public static void TrackData(string id) {
			TrackData(id, string.Empty, string.Empty, string.Empty);
		}
		/// <summary>
		/// The price is formatted with the invariant culture so the receipt validation always gets
		/// a '.' decimal separator.
		/// </summary>
		public static void TrackData(string id, string transaction_id, string receipt, string signature) {
			if (instance != null && instance.data != null && instance.data.ContainsKey(id) && ProductData.currency_code != null) {
				Log.Write("Traking data success");
				AppsFlyer.setCustomerUserID(Data.Player.player_name);
				AppsFlyer.validateReceipt(
					IABModule.public_key,
					receipt,
					signature,
					instance.data[id].price.ToString(System.Globalization.CultureInfo.InvariantCulture),
					ProductData.currency_code,
					null
					);
				UI.Social.UISocialMenu_Facebook.TrackPurchase(ProductData.currency_code, instance.data[id].price);
			}
			else
				Log.WriteToScreen("Traking data fail");
		}

		public static ProductData GetData(string id) {
			if (instance != null && instance.data != null && instance.data.ContainsKey(id))
				return instance.data[id];
			else
				return null;
		}

		public void CollectData() {
			Debug.Log("PurchaseDataCollector CollectData");
			Send();
		}
		public static void CollectDataStatic() {
			if (instance != null)
				instance.CollectData();
		}

		void Send() {
			// The catalogue is always requested for the google_play payment type.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold/getList?payment_type=google_play"));
		}

		System.Collections.IEnumerator ProcessRequest(string url) {
			Debug.LogFormat("PurchaseDataCollector.ProcessRequest [{0}]", url);
			// The request is obtained by the fixed key "purchase_data_collector", and the
			// coroutine yields one frame at a time until it finishes.
			QueueWWW www_ = QueueWWW.GetInstance("purchase_data_collector", url);
			while (www_.processing)
				yield return 0;
			if (!string.IsNullOrEmpty(www_.error)) {
				Log.Write(www_.error);
				Debug.Log(www_.error);
				yield break;
			}
			Debug.Log("PurchaseDataCollector: " + www_.text);
			yield return 0;

			MiniJSON.JSONObject json = MiniJSON.JSONObject.Parse(www_.text);
			// Once parsed, only the JSON object is needed, so the request is disposed before the
			// response is read.
			www_.Dispose();
			MiniJSON.JSONObject response = json.GetObject("response");

			Debug.Log(response.ToString());

			if (response.ContainsKey("error")) {
				MiniJSON.JSONObject error= response.GetObject("error");
				Log.Write(error.GetString("description") + "  /  " + error.GetString("message"));
				yield break;
			}
			// The same response also carries player and server state, which is applied before the
			// products are read.
			NetHelper.Net_player_update(response);
			NetHelper.Net_server_update(response);

			// пришход данные о ценах
			if (response.ContainsKey("payment_products")) {
				MiniJSON.JSONArray payment_products = response.GetArray("payment_products");
				List<string> pids = new List<string>();

				// Old products are dropped before parsing. If payment_products is null,
				// product_pool.lists stays null and GetProductListInternal logs an error and
				// returns null.
				data.Clear();
				product_pool = new ProductListPool();
				if (payment_products != null) {
					product_pool.lists = new List<ProductList>();
					foreach (System.Object pobj in payment_products) {
						Debug.Log("PDC Try parse new product list");
						MiniJSON.JSONObject list_		= new MiniJSON.JSONObject(pobj);
						ProductList product_list = new ProductList();
						product_list.is_default = list_.GetBoolean("default");
						MiniJSON.JSONArray currencies = list_.GetArray("currencies");
						product_list.currency = new List<string>();
						if (currencies != null) {
							Debug.Log("PDC Get currency list");
							foreach (System.Object cobj in currencies) {
								Debug.LogFormat("Add currency {0}", cobj as string);
								product_list.currency.Add(cobj as string);
							}
						}
						MiniJSON.JSONArray items = list_.GetArray("items");
						product_list.data = new List<UI.Gold.UIGold.PanelData_Price>();
						if (items != null) {
							Debug.Log("PDC Get item list");
							foreach (System.Object iobj in items) {
								MiniJSON.JSONObject item = new MiniJSON.JSONObject(iobj);

								UI.Gold.UIGold.PanelData_Price gold_items = new UI.Gold.UIGold.PanelData_Price();
								gold_items.product_id = item.GetString("id");
								Debug.LogFormat("PDC Add item {0}", gold_items.product_id);
								gold_items.gold		  = item.GetInt("gold");
								gold_items.bonus	  = item.GetInt("bonus");
								gold_items.price	  = item.GetString("price");
								gold_items.mark		  = item.GetInt("mark");

								// Product ids must be unique across all lists, since
								// Dictionary.Add throws on a repeated key. The entry holds no
								// price until the store answers.
								data.Add(gold_items.product_id, new ProductData());
								pids.Add(gold_items.product_id);

								product_list.data.Add(gold_items);
							}
						}
						product_pool.lists.Add(product_list);
					}
				}
				// выставляем продукты из IAP
				IABModule.RequestProductData(pids.ToArray(), DrawPurchaseList);
			}
		}

		void DrawPurchaseList(List<IAPProduct> list) {
			Debug.Log("DrawPurchaseList get product data from store, count=" + list.Count);

			if (list != null && list.Count > 0) {
				product_data_raw = list;

				// Only the first store product sets the currency, so every product is assumed to
				// share it.
				ProductData.currency_code = list[0].currencyCode;
				Debug.LogFormat("currency code = " + list[0].currencyCode);

				for(int i=0;i<list.Count;i++)
				{
					if (data.ContainsKey(list[i].productID) && data[list[i].productID] != null) {
						data[list[i].productID].cur_code        = ProductData.currency_code;
                        data[list[i].productID].value = list[i].price;
                        data[list[i].productID].micros = list[i].price_amount_micros;
                        // The store price string is replaced by a number built from micros, for
                        // example 1990000 becomes 1.99. It is then parsed with the same current
                        // culture that produced it.
                        list[i].price       = ConvertPriceToNumber( list[i].price_amount_micros );

                        Log.Write(string.Format("id={0}, price={1}, currency_code={2}", list[i].productID, list[i].price, ProductData.currency_code));
                        if (!float.TryParse(list[i].price, out data[list[i].productID].price))
                        {
                            // An unparsable price removes the id, so GetData returns null for it
                            // and TrackData reports failure.
                            data.Remove(list[i].productID);
                        }
                        else
                        {
                            Debug.LogFormat("price = {0}", data[list[i].productID].price);
                        }
					}
					else
						Debug.LogFormat("DrawPurchaseList: cant find id {0}", list[i].productID);
				}
			}
		}

        string ConvertPriceToNumber(long price)
        {
            // Micros are millionths of the currency unit; decimal division keeps 1990000 exact as
            // 1.99.
            return ((decimal)price / 1000000).ToString();
        }

        protected static string GetPriceString(string cur_code, string value, long micros) {
			string result;
			// Micros are used on Android or whenever they are positive; the format drops trailing
			// zeros, so 2000000 becomes "2" and 1990000 becomes "1.99".
			if (Application.platform == RuntimePlatform.Android || micros > 0)
				result = string.Format("{0:0.##}", (decimal)micros / 1000000);
			else
				result = value;

			if (string.IsNullOrEmpty(result))
				return string.Empty;
			// Each listed code, except USD, fills the {0} slot of a localized template. USD is
			// prefixed with "$", and any other code gives an empty string.
			switch (cur_code) {
				case "EUR":
					return string.Format(I2.Loc.ScriptLocalization.Get("currency.eur"), result);
				case "KZT":
					return string.Format(I2.Loc.ScriptLocalization.Get("currency.kzt"), result);
				case "UAH":
					return string.Format(I2.Loc.ScriptLocalization.Get("currency.uah"), result);
				case "PLN":
					return string.Format(I2.Loc.ScriptLocalization.Get("currency.pln"), result);
				case "RUB":
					return string.Format(I2.Loc.ScriptLocalization.Get("currency.rub"), result);
				case "GBP":
					return string.Format(I2.Loc.ScriptLocalization.Get("currency.gbp"), result);
				case "USD":
					return string.Format("${0}", result);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Writes the last raw store reply to the on-screen debug log, and does nothing before a
		/// store reply has arrived.
		/// </summary>
		public static void DumpProductData() {
			if (instance == null || instance.product_data_raw == null)
				return;
			foreach (var pd in instance.product_data_raw) {
				NGUIDebug.Log(string.Format("product id={0}, cur={1}, price={2}, minis={3}", pd.productID, pd.currencyCode, pd.price, pd.price_amount_micros));
			}
		}

		public void RunPurchceTest(List<string> list) {
		}
	}

}

namespace GameCore.Prime31 {

	// сериализация покупки
	public class PurchaseDataSerializer : MonoBehaviour {
		/// <summary>
		/// The layout is "v1#originalJson#signature#productId", with the version tag first so
		/// Deserialize can recognise the format.
		/// </summary>
		public string Serialize(GooglePurchase purchase) {
			StringBuilder sb = new StringBuilder();
			string version = "v1";
			sb.AppendFormat("{0}#{1}#{2}#{3}", version, purchase.originalJson, purchase.signature, purchase.productId);
			return sb.ToString();
		}
		/// <summary>
		/// Splitting on '#' assumes none of the fields contains '#'. A "v1" string needs at least
		/// four parts, because index 3 is read.
		/// </summary>
		public GooglePurchase Deserialize(string data) {
			string[] data_array = data.Split('#');
			if (data_array != null && data_array.Length > 0 && data_array[0] == "v1") {
				GooglePurchase _result = new GooglePurchase(
					new Dictionary<string, object> {
						{"productId", data_array[3]},
						{"signature", data_array[2]},
						{"originalJson", data_array[1]}
					});
				return _result;
			}
			return null;
		}
	}

}
