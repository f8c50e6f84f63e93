/*
 * Declares the Network List Manager COM types so managed code can create the manager and query
 * internet connectivity.
 */
using System;
using System.Runtime.InteropServices;

// The Network List Manager type library (netprofm), declared in source.
namespace NETWORKLIST
{
    /// <summary>
    /// The bits combine: 0x40 | 0x200 = 0x240 means IPv4 internet plus IPv6 local network.
    /// DISCONNECTED is 0, so HasFlag on it is always true; test it by equality instead.
    /// </summary>
    [Flags]
    public enum NLM_CONNECTIVITY
    {
        NLM_CONNECTIVITY_DISCONNECTED = 0,
        NLM_CONNECTIVITY_IPV4_NOTRAFFIC = 0x1,
        NLM_CONNECTIVITY_IPV6_NOTRAFFIC = 0x2,
        NLM_CONNECTIVITY_IPV4_SUBNET = 0x10,
        NLM_CONNECTIVITY_IPV4_LOCALNETWORK = 0x20,
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
        NLM_CONNECTIVITY_IPV6_SUBNET = 0x100,
        NLM_CONNECTIVITY_IPV6_LOCALNETWORK = 0x200,
        NLM_CONNECTIVITY_IPV6_INTERNET = 0x400
    }

    /// <summary>
    /// The methods in vtable order; only IsConnectedToInternet and GetConnectivity are called.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetworkListManager
    {
        /// <summary>
        /// Removing or reordering these unused members would move the called members onto the wrong
        /// vtable slots.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        object GetNetworks(int Flags);

        [return: MarshalAs(UnmanagedType.Interface)]
        object GetNetwork(Guid gdNetworkId);

        [return: MarshalAs(UnmanagedType.Interface)]
        object GetNetworkConnections();

        [return: MarshalAs(UnmanagedType.Interface)]
        object GetNetworkConnection(Guid gdNetworkConnectionId);

        /// <summary>
        /// VariantBool converts the COM VARIANT_BOOL (-1 for true, 0 for false) to a bool.
        /// </summary>
        bool IsConnectedToInternet { [return: MarshalAs(UnmanagedType.VariantBool)] get; }

        bool IsConnected { [return: MarshalAs(UnmanagedType.VariantBool)] get; }

        NLM_CONNECTIVITY GetConnectivity();
    }

    /// <summary>
    /// CoClass lets "new NetworkListManager()" create a NetworkListManagerClass instance through
    /// that class's GUID.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [CoClass(typeof(NetworkListManagerClass))]
    public interface NetworkListManager : INetworkListManager
    {
    }

    [ComImport]
    [Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class NetworkListManagerClass
    {
    }
}
