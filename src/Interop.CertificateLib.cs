/*
 * Bridges a COM object's connection-point events to a .NET event. The provider treats the object
 * as a connection-point container; the first handler added finds the connection point and creates
 * the helper list. Each handler gets its own sink helper, advised on that point, whose cookie is
 * kept so removal or disposal can unadvise it.
 */
namespace CertificateLib
{
using System.Runtime.InteropServices;
using System;

sealed internal partial class _ICertificateXEvents_EventProvider : 
    _ICertificateXEvents_Event, 
    IDisposable
{
    System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

    System.Collections.ArrayList m_aEventSinkHelpers;

    private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint = null;

    // Methods
    private void Init()
    {
        // Interface id of the outgoing event interface the connection point is looked up by.
        Guid riid = new Guid(new byte[] {0x2c, 0xde, 70, 0x97, 0x22, 0xa4, 0xb7, 0x49, 140, 0xb8, 0x66, 180, 0x26, 0xb2, 0x10, 0x44} );
        m_ConnectionPointContainer.FindConnectionPoint(ref riid, out m_ConnectionPoint);
        m_aEventSinkHelpers = new System.Collections.ArrayList();
    }

    public _ICertificateXEvents_EventProvider( object RCWObject )
    {
        m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) RCWObject;
    }

    public void Dispose()
    {
        Finalize();
        GC.SuppressFinalize(this);
    }

    public void Finalize()
    {
        // No handler was ever added, so Init never ran and the helper list is still null.
        if (m_ConnectionPoint == null)
            return;
        foreach (_ICertificateXEvents_SinkHelper helper in m_aEventSinkHelpers)
            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
    }

    public event Action Done
    {
        add
        {
            if (m_ConnectionPoint == null)
                Init();
            // Each add advises a separate sink, so adding one delegate twice gives two
            // subscriptions.
            _ICertificateXEvents_SinkHelper helper = new() { m_DoneDelegate = value };
            m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
            m_aEventSinkHelpers.Add(helper);
        }
        remove
        {
            foreach (_ICertificateXEvents_SinkHelper helper in m_aEventSinkHelpers)
            {
                // Only the first helper whose delegate equals the one being removed is unadvised.
                if (helper.m_DoneDelegate == value)
                {
                    m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    m_aEventSinkHelpers.Remove(helper);
                    // Returning right after Remove keeps the foreach from advancing over the
                    // modified list, which would throw.
                    return;
                }
            }
        }
    }
}

public interface _ICertificateXEvents
{
    void Done();
}

[ComEventInterface(typeof(_ICertificateXEvents), typeof(_ICertificateXEvents_EventProvider))]
public interface _ICertificateXEvents_Event
{
    event Action Done;
}

sealed internal class _ICertificateXEvents_SinkHelper : _ICertificateXEvents
{
    public Action m_DoneDelegate;
    public int m_dwCookie;

    /// <summary>
    /// The COM source calls this sink method, which forwards to the stored handler.
    /// </summary>
    public void Done() => m_DoneDelegate();
}
}
