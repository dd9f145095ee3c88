using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.KKLog;
using briredor.NetLog;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    /// <summary>
    /// Prices, orders, time exchange and coin transfer against a listener standing for the account
    /// server. The pay view models and windows name WPF types (pages, QR images, windows), so their
    /// steps are followed one level down: the services they call, in the order they call them,
    /// and the rules they read from the answers.
    /// </summary>
    public class PurchaseTests
    {
        private const string Prices = "{\"prices\":{" +
            "\"1\":{\"days\":\"30\",\"note\":\"月卡\",\"price\":\"30\",\"tag\":[\"month\"]}," +
            "\"12\":{\"days\":\"365\",\"note\":\"年卡\",\"price\":\"199.5\",\"tag\":[\"month\"]}," +
            "\"m600\":{\"days\":\"10\",\"minutes\":\"600\",\"note\":\"10小时\",\"price\":\"10\",\"tag\":[\"minute\"]}," +
            "\"s30\":{\"high_vip_days\":\"30\",\"note\":\"超级月卡\",\"price\":\"45\",\"tag\":[\"high_vip\"]}}}";

        private static bool WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end)
            {
                if (done())
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// The account server: prices, orders (the query answers the next status queued), redeem
        /// and transfer as the test sets them.
        /// </summary>
        private static TestServer Server(ConcurrentQueue<int> statuses = null, Func<SeenRequest, string> other = null)
        {
            TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                switch (r.Path)
                {
                    case "/jsAPI/order/prices":
                        return TestServer.Answer(200, "ok", Prices);
                    case "/jsAPI/order/create":
                        return TestServer.Answer(200, "ok", "{\"sn\":\"A1\",\"wechatpay_link\":\"weixin://wxpay/bizpayurl?pr=A1\",\"alipay_link\":\"http://127.0.0.1/alipay/A1\"}");
                    case "/jsAPI/order/query_order":
                        int status;
                        return statuses != null && statuses.TryDequeue(out status)
                            ? TestServer.Answer(200, "ok", "{\"status\":" + status + "}")
                            : TestServer.Answer(-2000, "busy", null);
                    default:
                        return other != null ? other(r) : TestServer.Answer(200, "ok", null);
                }
            }));
            LogServer.ServerAddress = server.Url;
            return server;
        }

        [Fact]
        public void PricesAreParsedIntoThePlansEachPayPageOffers()
        {
            using (TestServer server = Server())
            {
                NetVIPPrice prices = new NetVIPPrice(null);
                prices.Fire();

                Assert.Equal(NetCodeValue.Ok, prices.Code.Value);
                var list = prices.VIPPriceList.List;
                // PayViewModel offers the "month" plans, TimePayViewModel the "minute" ones,
                // SvipPayViewModel the "high_vip" ones.
                Assert.Equal(new[] { "1", "12" }, list.Where(x => x.Value.Tag.Exists(t => t == "month")).Select(x => x.Key).ToArray());
                Assert.Equal("199.5", list["12"].Price);
                Assert.Equal("365", list["12"].Days);
                Assert.Equal("年卡", list["12"].Note);
                Assert.Equal("600", list.Single(x => x.Value.Tag.Contains("minute")).Value.Minutes);
                Assert.Equal("30", list.Single(x => x.Value.Tag.Contains("high_vip")).Value.High_Vip_Days);
            }
        }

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

        /// <summary>
        /// The order is placed for the chosen plan and method, then polled as the pay windows do:
        /// unpaid (and a failed answer) keeps waiting, paid runs the finish step, which posts the
        /// finished record for the order.
        /// </summary>
        [Fact]
        public void OrderIsPlacedAndPolledUntilTheServerSaysPaid()
        {
            ConcurrentQueue<int> statuses = new ConcurrentQueue<int>(new[] { NetQueryPurchaseOrder.Waiting, NetQueryPurchaseOrder.Waiting, NetQueryPurchaseOrder.Paid });
            using (TestServer server = Server(statuses))
            {
                NetPurchaseOrder order = new NetPurchaseOrder(null, "12", PayMethod.WECHATPAY, CarType.months);
                order.Fire();

                Assert.Equal(NetCodeValue.Ok, order.Code.Value);
                Assert.Equal("A1", order.Order.OrderID);
                Assert.Equal("weixin://wxpay/bizpayurl?pr=A1", order.Order.WeChatpayLink);
                Assert.Same(PayMethod.WECHATPAY, order.Order.PayMethod);
                var form = HttpUtility.ParseQueryString(server.Seen("/jsAPI/order/create").Single().Body);
                Assert.Equal("12", form["months"]);
                Assert.Equal("wechatpay", form["pay_method"]);
                Assert.Equal("months", form["type"]);

                int polls = 0;
                bool paid = false;
                while (!paid && polls < 10)
                {
                    NetQueryPurchaseOrder query = new NetQueryPurchaseOrder(null, order.Order.OrderID);
                    query.Fire();
                    polls++;
                    Assert.False(query.IsClosed);
                    paid = query.Code.Value == NetCodeValue.Ok && query.OrderStatus == NetQueryPurchaseOrder.Paid;
                }
                Assert.True(paid);
                Assert.Equal(3, polls);
                Assert.Equal("?sn=A1", server.Seen("/jsAPI/order/query_order").First().Query);

                // The finish step posts the finished record of each paid order (the log server
                // lowercases what it sends).
                KKLogServer.Instance.LogPost(new KKPurchaseStatus { OrderID = order.Order.OrderID, PayStatus = KKPayStatus.FINISHED, PayMethod = PayMethod.WECHATPAY.Value }, "u1");
                Assert.True(WaitFor(() => server.Seen("/tracelog/").Any(r => r.Body.Contains("\"id\":\"a1\"") && r.Body.Contains("\"pay_method\":\"wechatpay\""))));
            }
        }

        [Fact]
        public void FailedAnswerKeepsWaitingAndClosedOrderEndsThePollUnpaid()
        {
            ConcurrentQueue<int> statuses = new ConcurrentQueue<int>();
            using (TestServer server = Server(statuses))
            {
                NetQueryPurchaseOrder failed = new NetQueryPurchaseOrder(null, "A1");
                failed.Fire();
                Assert.NotEqual(NetCodeValue.Ok, failed.Code.Value);
                Assert.False(failed.IsClosed);
                Assert.NotEqual(NetQueryPurchaseOrder.Paid, failed.OrderStatus);

                statuses.Enqueue(NetQueryPurchaseOrder.Closed);
                NetQueryPurchaseOrder closed = new NetQueryPurchaseOrder(null, "A1");
                closed.Fire();
                Assert.True(closed.IsClosed);
                Assert.NotEqual(NetQueryPurchaseOrder.Paid, closed.OrderStatus);
            }
        }

        [Fact]
        public void EmptyExchangeCodeSendsNothing()
        {
            using (TestServer server = Server())
            {
                ExchangeCodeViewModel vm = new ExchangeCodeViewModel { ExchangeCode = "  " };
                Assert.Null(vm.Redeem(null));
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public void RejectedExchangeCodeShowsTheServersMessage()
        {
            using (TestServer server = Server(other: r =>
                HttpUtility.ParseQueryString(r.Body)["code"] == "GOOD1"
                    ? TestServer.Answer(200, "ok", null)
                    : TestServer.Answer(-2001, "兑换码无效", null)))
            {
                ExchangeCodeViewModel vm = new ExchangeCodeViewModel { ExchangeCode = "BAD1" };
                NetRedeemCode rejected = vm.Redeem(null);
                Assert.Equal("BAD1", HttpUtility.ParseQueryString(server.Seen("/jsAPI/user/redeem").Single().Body)["code"]);
                Assert.Equal("兑换失败：兑换码无效", ExchangeCodeViewModel.ResultMessage(rejected));

                vm.ExchangeCode = "GOOD1";
                Assert.Equal("兑换成功！", ExchangeCodeViewModel.ResultMessage(vm.Redeem(null)));
            }
        }

        [Fact]
        public void CoinTransferCarriesReceiverAndAmountAndShowsTheRefusal()
        {
            using (TestServer server = Server(other: r => TestServer.Answer(-2001, "K币余额不足", null)))
            {
                NetCoinTransfer transfer = new NetCoinTransfer(null, "13900000000", "500", "", "gift");
                transfer.Fire();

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
            TransferCoinViewModel vm = new TransferCoinViewModel { AccountString = "13900000000", Amount = "99" };
            object[] args = { null, true };
            bool ok = (bool)typeof(TransferCoinViewModel).GetMethod("AccountCheck", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, args);
            Assert.False(ok);
            Assert.Equal("转账K币不能少于100", args[0]);
        }
    }
}
