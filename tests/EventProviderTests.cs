// CertificateX plays the CertificateX COM object; this machine has no COM.
#:project ../src
#:property PublishAot=false
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using CertificateLib;

// Two subscriptions minus one removal should give one call on the first Fire, and disposal should
// stop the second, so runs must end at 1.
int runs = 0;
Action handler = () => runs++;
_ICertificateXEvents_EventProvider provider = new(DispatchProxy.Create<IConnectionPointContainer, CertificateX>());
provider.Done += handler;
provider.Done += handler;
provider.Done -= handler;
CertificateX.Fire();
provider.Dispose();
CertificateX.Fire();
if (runs != 1)
    throw new Exception("ran " + runs);
Console.WriteLine("1 passed, 0 failed");

class CertificateX : DispatchProxy
{
    /// <summary>
    /// Slots are nulled rather than removed, so every cookie keeps matching its index.
    /// </summary>
    static List<_ICertificateXEvents> s_Sinks = new();

    public static void Fire() => s_Sinks.ForEach(sink => sink?.Done());

    protected override object Invoke(MethodInfo method, object[] args)
    {
        if (method.Name == "Advise")
        {
            s_Sinks.Add((_ICertificateXEvents)args[0]);
            // Cookies are 1-based list positions: the first sink gets cookie 1 at index 0.
            args[1] = s_Sinks.Count;
        }
        else if (method.Name == "Unadvise")
            s_Sinks[(int)args[0] - 1] = null;
        else
            args[1] = Create<IConnectionPoint, CertificateX>();
        return null;
    }
}
