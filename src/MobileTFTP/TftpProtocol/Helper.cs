/*
 * Holds one nested enum that gives readable names to numeric socket error codes; the class itself
 * has no state and its constructor does nothing.
 */
namespace MobileTFTP.TftpProtocol
{
    public class Helper
    {
        public Helper()
        { }

        /// <summary>
        /// Values follow the Windows Sockets error numbering, so a numeric socket error code can be
        /// cast to this type to get a readable name; a number with no member here, such as 10059,
        /// still casts but prints as plain digits.
        /// </summary>
        public enum SOCKET_ERROR
        {
            Interrupted_function_call = 10004,
            Permission_denied = 10013,
            Bad_address = 10014,
            Invalid_argument = 10022,
            Too_many_open_files = 10024,
            Resource_temporarily_unavailable = 10035,
            Operation_in_progress = 10036,
            Operation_already_in_progress = 10037,
            Socket_operation_on_nonsocket = 10038,
            Destination_address_required = 10039,
            Message_too_long = 10040,
            Protocol_wrong_type_for_socket = 10041,
            Bad_protocol_option = 10042,
            Protocol_not_supported = 10043,
            Socket_type_not_supported = 10044,
            Operation_not_supported = 10045,
            Protocol_family_not_supported = 10046,
            Address_family_not_supported_by_protocol_family = 10047,
            Address_already_in_use = 10048,
            Cannot_assign_requested_address = 10049,
            Network_is_down = 10050,
            Network_is_unreachable = 10051,
            Network_dropped_connection_on_reset = 10052,
            Software_caused_connection_abort = 10053,
            Connection_reset_by_peer = 10054,
            No_buffer_space_available = 10055,
            Socket_is_already_connected = 10056,
            Socket_is_not_connected = 10057,
            Cannot_send_after_socket_shutdown = 10058,
            Connection_timed_out = 10060,
            Connection_refused = 10061,
            Host_is_down = 10064,
            No_route_to_host = 10065,
            Too_many_processes = 10067,
            Network_subsystem_unavailable = 10091,
            Winsock_dll_version_wrong = 10092,
            WSANOTINITIALISED = 10093,
            Graceful_shutdown_in_progress = 10101,
            Class_type_not_found = 10109,
            /// <summary>
            /// The 11001 to 11004 block covers host-name lookup failures rather than failures of a
            /// socket operation.
            /// </summary>
            Host_not_found = 11001,
            Nonauthoritative_host_not_found = 11002,
            nonrecoverable_error = 11003,
            Valid_name_no_data_record_of_requested_type = 11004
        }
    }
}
