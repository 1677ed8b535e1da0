using System;
using System.Threading;
using Host;
using Xunit;

namespace PrivaLor.Tests
{
    public class WebApiTests : AppTest
    {
        [Fact]
        public void AnUnreachableWebApiShowsTheFoutjeAlertAndTheAppGoesOn()
        {
            HostPlatform.ApiProxy.Address = new Uri("http://127.0.0.1:" + FreePort());
            StartApp();

            WaitFor(() => Array.IndexOf(Alerts, "Foutje: Oeps, kon geen data ophalen. Probeer het zometeen nog eens...") >= 0, "the Foutje alert");
            // Home's first refresh, a second after start, asks the unreachable API for the programme too.
            Thread.Sleep(2000);
            Assert.NotNull(Run(() => App.MainPage));
        }
    }
}
