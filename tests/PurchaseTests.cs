/*
 * Each test starts a TestServer whose handler answers the price, order-create and order-query
 * paths. It then fires one network service and checks both the fields the service parsed and the
 * requests the server recorded. Order queries share a queue of statuses, and each query takes the
 * next one. Once the queue is empty the server answers code -2000, which lets a test see a failed
 * query. Redeem and transfer answers come from the optional other handler. The last test needs no
 * server: it calls a private check of the transfer view model through reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Web;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    /// <summary>
    /// Prices, orders, time exchange and coin transfer against a listener standing for the account
    /// server. The pay view models and windows hold or open WPF types (pages, QR images, windows),
    /// so Mono can't load them; their services are tested here.
    /// </summary>
    public class PurchaseTests
    {
        /// <summary>
        /// Four plans, keyed "1", "12", "m600" and "s30", with every number sent as a string. The
        /// fields differ by plan: month plans carry days, the minute plan adds minutes, and the
        /// high_vip plan carries high_vip_days but no days.
        /// </summary>
        private const string Prices = "{\"prices\":{" +
            "\"1\":{\"days\":\"30\",\"note\":\"月卡\",\"price\":\"30\",\"tag\":[\"month\"]}," +
            "\"12\":{\"days\":\"365\",\"note\":\"年卡\",\"price\":\"199.5\",\"tag\":[\"month\"]}," +
            "\"m600\":{\"days\":\"10\",\"minutes\":\"600\",\"note\":\"10小时\",\"price\":\"10\",\"tag\":[\"minute\"]}," +
            "\"s30\":{\"high_vip_days\":\"30\",\"note\":\"超级月卡\",\"price\":\"45\",\"tag\":[\"high_vip\"]}}}";

        /// <summary>
        /// The account server: prices, orders (the query answers the next status queued), redeem
        /// and transfer as the test sets them.
        /// </summary>
        private static TestServer Server(ConcurrentQueue<int> statuses = null, Func<SeenRequest, string> other = null)
        {
            // WithToken answers the token and time paths, so the switch below only sees the calls
            // under test.
            return new TestServer(TestServer.WithToken(r =>
            {
                switch (r.Path)
                {
                    case "/jsAPI/order/prices":
                        return TestServer.Answer(200, "ok", Prices);
                    case "/jsAPI/order/create":
                        return TestServer.Answer(200, "ok", "{\"sn\":\"A1\",\"wechatpay_link\":\"weixin://wxpay/bizpayurl?pr=A1\",\"alipay_link\":\"http://127.0.0.1/alipay/A1\"}");
                    case "/jsAPI/order/query_order":
                        int status;
                        // Each query removes one status from the queue. With the queue {Waiting,
                        // Paid}, the first query gets Waiting, the second Paid, and the third
                        // finds the queue empty and gets code -2000 with null data. A null queue
                        // gives -2000 on every query.
                        return statuses != null && statuses.TryDequeue(out status)
                            ? TestServer.Answer(200, "ok", "{\"status\":" + status + "}")
                            : TestServer.Answer(-2000, "busy", null);
                    default:
                        // Paths the switch does not name go to the test's other handler, or get
                        // code 200 with null data when there is none.
                        return other != null ? other(r) : TestServer.Answer(200, "ok", null);
                }
            }));
        }

        [Fact]
        public void PricesAreParsedIntoThePlans()
        {
            using (TestServer server = Server())
            {
                // The asserts follow Fire directly, so the test relies on Fire finishing its
                // request before it returns.
                NetVIPPrice prices = new NetVIPPrice(null);
                prices.Fire();

                Assert.Equal(NetCodeValue.Ok, prices.Code.Value);
                var list = prices.VIPPriceList.List;
                // The expected keys are in the order they appear in the Prices JSON.
                Assert.Equal(new[] { "1", "12", "m600", "s30" }, list.Keys.ToArray());
                Assert.Equal(new[] { "month" }, list["12"].Tag);
                Assert.Equal("199.5", list["12"].Price);
                Assert.Equal("365", list["12"].Days);
                Assert.Equal("年卡", list["12"].Note);
                Assert.Equal("600", list["m600"].Minutes);
                Assert.Equal("30", list["s30"].High_Vip_Days);
            }
        }

        /// <summary>
        /// An answer of code 200 whose data lacks a prices member must leave VIPPriceList null, not
        /// an empty list.
        /// </summary>
        [Fact]
        public void AnswerWithoutPricesLeavesNoPlans()
        {
            using (TestServer server = new TestServer(TestServer.WithToken(r => TestServer.Answer(200, "ok", "{}"))))
            {
                NetVIPPrice prices = new NetVIPPrice(null);
                prices.Fire();
                Assert.Null(prices.VIPPriceList);
            }
        }

        [Fact]
        public void AnOrderIsPlacedAndItsQueriesTellWaitingPaidOrFailed()
        {
            // Two statuses are queued, one for each query that is expected to succeed.
            ConcurrentQueue<int> statuses = new ConcurrentQueue<int>(new[] { NetQueryPurchaseOrder.Waiting, NetQueryPurchaseOrder.Paid });
            using (TestServer server = Server(statuses))
            {
                NetPurchaseOrder order = new NetPurchaseOrder(null, "12", PayMethod.WECHATPAY, CarType.months);
                order.Fire();

                Assert.Equal("A1", order.Order.OrderID);
                Assert.Equal("weixin://wxpay/bizpayurl?pr=A1", order.Order.WeChatpayLink);
                Assert.Same(PayMethod.WECHATPAY, order.Order.PayMethod);
                // The create body is a URL-encoded form, and ParseQueryString decodes it. Single
                // also checks that exactly one create request was sent.
                var form = HttpUtility.ParseQueryString(server.Seen("/jsAPI/order/create").Single().Body);
                Assert.Equal("12", form["months"]);
                Assert.Equal("wechatpay", form["pay_method"]);
                Assert.Equal("months", form["type"]);

                NetQueryPurchaseOrder waiting = Query(order.Order.OrderID);
                // The order id goes in the query string as sn. Query keeps its leading question
                // mark.
                Assert.Equal("?sn=A1", server.Seen("/jsAPI/order/query_order").First().Query);
                Assert.Equal(NetQueryPurchaseOrder.Waiting, waiting.OrderStatus);
                Assert.Equal(NetQueryPurchaseOrder.Paid, Query("A1").OrderStatus);

                // The queue is empty by now, so the server answers -2000. The test expects a
                // non-Ok code and an OrderStatus that still reads Waiting, even though no status
                // came back.
                NetQueryPurchaseOrder failed = Query("A1");
                Assert.NotEqual(NetCodeValue.Ok, failed.Code.Value);
                Assert.Equal(NetQueryPurchaseOrder.Waiting, failed.OrderStatus);
            }
        }

        /// <summary>
        /// Builds a query for one order id, fires it and returns it so its fields can be read.
        /// </summary>
        private static NetQueryPurchaseOrder Query(string id)
        {
            NetQueryPurchaseOrder query = new NetQueryPurchaseOrder(null, id);
            query.Fire();
            return query;
        }

        /// <summary>
        /// ExchangeCodeViewModel's Submit (which refuses an empty code locally) opens a window, so
        /// the request it makes is made here as it makes it.
        /// </summary>
        [Fact]
        public void RejectedExchangeCodeShowsTheServersMessage()
        {
            // The answer depends on the form's code field: "GOOD1" gets 200 and any other code
            // gets -2001 with a message.
            using (TestServer server = Server(other: r =>
                HttpUtility.ParseQueryString(r.Body)["code"] == "GOOD1"
                    ? TestServer.Answer(200, "ok", null)
                    : TestServer.Answer(-2001, "兑换码无效", null)))
            {
                NetRedeemCode rejected = new NetRedeemCode(null, "BAD1");
                rejected.Fire();
                Assert.Equal("BAD1", HttpUtility.ParseQueryString(server.Seen("/jsAPI/user/redeem").Single().Body)["code"]);
                Assert.NotEqual(NetCodeValue.Ok, rejected.Code.Value);
                // Message holds the server's msg text exactly as it was sent.
                Assert.Equal("兑换码无效", rejected.Message);

                NetRedeemCode redeemed = new NetRedeemCode(null, "GOOD1");
                redeemed.Fire();
                Assert.Equal(NetCodeValue.Ok, redeemed.Code.Value);
            }
        }

        [Fact]
        public void CoinTransferCarriesReceiverAndAmountAndKeepsTheRefusal()
        {
            // Every path other than the token, time and order paths is refused with -2001.
            using (TestServer server = Server(other: r => TestServer.Answer(-2001, "K币余额不足", null)))
            {
                NetCoinTransfer transfer = new NetCoinTransfer(null, "13900000000", "500", "", "gift");
                transfer.Fire();

                // Only the receiver and the amount are checked in the form; the other constructor
                // arguments are not asserted.
                var form = HttpUtility.ParseQueryString(server.Seen("/jsAPI/user/transfer").Single().Body);
                Assert.Equal("13900000000", form["target_mobile"]);
                Assert.Equal("500", form["amount"]);
                Assert.NotEqual(NetCodeValue.Ok, transfer.Code.Value);
                Assert.Equal("K币余额不足", transfer.Message);
            }
        }

        [Fact]
        public void CoinTransferBelowTheMinimumIsRefusedLocally()
        {
            // No server is started, because the refusal happens before any request.
            TransferCoinViewModel vm = new TransferCoinViewModel { AccountString = "13900000000", Amount = "99" };
            // Invoke writes out-parameter values back into the args array, so after the call
            // args[0] holds the message that AccountCheck set.
            object[] args = { null, true };
            // The check is a non-public instance method, so it can only be reached through
            // reflection.
            bool ok = (bool)typeof(TransferCoinViewModel).GetMethod("AccountCheck", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, args);
            Assert.False(ok);
            // 99 is one below the minimum that the message names.
            Assert.Equal("转账K币不能少于100", args[0]);
        }
    }
}
