/*
 * Bridges managed game code to the native vallemex library. A block of private extern declarations
 * maps each ksdk_ export, and a matching block of public static methods gives callers a C#-named
 * entry point with the same parameters. No managed state is kept here: stores, users, messages,
 * rooms and events all live on the native side, so any required call order is the native library's
 * own. Scalar results pass straight through, while pointer results go to the AsString and As<T>
 * extension helpers for conversion. PollEvent is the one method with logic of its own, reading a
 * type tag and a payload pointer out of native event memory.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ValleMex
{
  /// <summary>
  /// Static P/Invoke wrapper over the native vallemex library. Each public method forwards to
  /// exactly one extern with the same arguments. Nothing here validates arguments or turns result
  /// codes into exceptions, so every Result, int or long status goes back to the caller unchanged.
  /// </summary>
  public static class ValleMex
  {
    /// <summary>
    /// DllImport resolves this name per platform, so the native binary has to ship under a name the
    /// runtime maps from "vallemex" on each target. Every extern below shares this constant, so
    /// renaming the library is a one-line change.
    /// </summary>
    private const string libraryName = "vallemex";

    /// <summary>
    /// No EntryPoint is set, so DllImport binds each extern to the native export whose name matches
    /// the C# method name exactly, and these ksdk_ names must stay spelled as the library exports
    /// them. No CallingConvention is given either, so the platform default applies to every
    /// declaration in the table. The marshaller copies each LPStr string argument into a temporary
    /// null-terminated native buffer for the length of the call, and a null C# string arrives as a
    /// null pointer.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_analytics_track_custom([MarshalAs(UnmanagedType.LPStr), In] string method, [MarshalAs(UnmanagedType.LPStr), In] string parameters);

    /// <summary>
    /// Every 64-bit id or time in this table is declared long, and every 32-bit one int or uint.
    /// Those C# widths must match the native parameter widths, because the marshaller copies the
    /// bits as declared and converts nothing.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_analytics_track_event(long eventId, [MarshalAs(UnmanagedType.LPStr), In] string parameters);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_analytics_init_crash_data(long timeStamp);

    /// <summary>
    /// component and version each become their own temporary native buffer, which the marshaller
    /// frees once the extern returns. Native code has to copy either string if it keeps it past the
    /// call.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_analytics_add_crash_data_version([MarshalAs(UnmanagedType.LPStr), In] string component, [MarshalAs(UnmanagedType.LPStr), In] string version);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_analytics_add_crash_data_info([In] AnalyticsCrashInfoIdentifier identifier, [MarshalAs(UnmanagedType.LPStr), In] string value);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_analytics_add_crash_data_log_message([MarshalAs(UnmanagedType.LPStr), In] string message);

    /// <summary>
    /// The other crash-data externs return Result, but this one returns a bare int, and
    /// AnalyticsSendCrashData passes it on with that same type.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_analytics_send_crash_data();

    /// <summary>
    /// The test name goes out as text and the case comes back as an unsigned 32-bit number. No
    /// mapping from that number to named cases is done on the C# side.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_analytics_get_user_ab_case([MarshalAs(UnmanagedType.LPStr), In] string testName);

    /// <summary>
    /// For an array argument, the marshaller pins or copies the array for the duration of the call.
    /// It does not derive size from the array, so size must not exceed state.Length, because native
    /// code reads as many elements as size says.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_dds_request_product_data([In] DdsStatePair[] state, uint size);

    /// <summary>
    /// The return is declared IntPtr rather than string. A string return would make the marshaller
    /// take ownership of the native buffer and free it, whereas here the raw pointer is handed to
    /// AsString for conversion.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dds_get_product_data();

    /// <summary>
    /// The purchase returns a 64-bit value, but ksdk_dds_get_purchased_product_data below is keyed
    /// by the uint productId, not by this long result.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_dds_purchase(uint productId, [MarshalAs(UnmanagedType.LPStr), In] string trackingId, [MarshalAs(UnmanagedType.LPStr), In] string placement);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dds_get_purchased_product_data(uint productId);

    /// <summary>
    /// This records a display, yet it returns a pointer, and DdsTrackStoreDisplayedToUser turns
    /// that pointer into a string. The guiId and guiElementId pair has the same types as the pair
    /// ksdk_dds_track_store_closed takes.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dds_track_store_displayed_to_user(uint storeId, int guiId, int guiElementId);

    /// <summary>
    /// There is no return value at all, so a caller of DdsTrackStoreClosed cannot learn from C#
    /// whether the native side accepted the call.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_dds_track_store_closed(int guiId, int guiElementId, [MarshalAs(UnmanagedType.LPStr), In] string trackingId);

    /// <summary>
    /// Dynamic store calls are keyed by a uint storeId at the set level and a uint productId at the
    /// product level. Both ids share one type, so passing one where the other belongs still
    /// compiles.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_dynamic_store_request_products(uint storeId);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_set_info(uint storeId);

    /// <summary>
    /// purchaseReference has the same string type that
    /// ksdk_dynamic_store_generate_purchase_reference yields after AsString, so a caller can pass
    /// that result straight in.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_dynamic_store_purchase(uint productId, [MarshalAs(UnmanagedType.LPStr), In] string purchaseReference);

    /// <summary>
    /// Each by-index extern in this group has a by-key twin that takes a propertyKey string
    /// instead. Both kinds return a pointer that the wrapper converts with the same As&lt;T&gt;
    /// type, so the two lookup styles produce identical managed results.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_info_by_index(uint storeId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_set_display_property_by_index(uint storeId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_set_display_property(uint storeId, [MarshalAs(UnmanagedType.LPStr), In] string propertyKey);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_display_property_by_index(uint productId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_display_property(uint productId, [MarshalAs(UnmanagedType.LPStr), In] string propertyKey);

    /// <summary>
    /// Product-part lookups take two uint indexes, the part index first and the property index
    /// second. Because both are uint, swapping them compiles without complaint.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_part_display_property_by_index(uint productId, uint productPartIndex, uint propertyIndex);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_part_display_property(uint productId, uint productPartIndex, [MarshalAs(UnmanagedType.LPStr), In] string propertyKey);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_generate_purchase_reference(uint storeId);

    /// <summary>
    /// Availability comes back as an int, not a bool, so DynamicStoreIsAvailable can carry more
    /// than two outcomes to its caller.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_dynamic_store_is_available(uint storeId);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_product_part_by_index(uint productId, uint index);

    /// <summary>
    /// The purchased-product externs below mirror the catalogue ones above, with the same parameter
    /// shapes and the same As&lt;T&gt; target types, but they call separate native exports.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_purchased_product_info(uint productId);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_purchased_product_display_property_by_index(uint productId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_purchased_product_display_property(uint productId, [MarshalAs(UnmanagedType.LPStr), In] string propertyKey);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_purchased_product_part_by_index(uint productId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_purchased_product_part_display_property_by_index(uint productId, uint productPartIndex, uint propertyIndex);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_dynamic_store_get_purchased_product_part_display_property(uint productId, uint productPartIndex, [MarshalAs(UnmanagedType.LPStr), In] string propertyKey);

    /// <summary>
    /// A bool return with no MarshalAs uses the default P/Invoke form, a 4-byte integer. Any
    /// nonzero 32-bit value reads as true, and 0 reads as false.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_graph_has_capability([In] GraphCapability capability);

    /// <summary>
    /// A bool argument is marshalled the same way, as a 4-byte integer holding 1 for true and 0 for
    /// false.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_graph_set_auto_connect_retries(bool enabled);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_connect([In] SigninNetwork signinNetwork);

    [DllImport(ValleMex.libraryName)]
    private static extern ConnectionStatus ksdk_graph_get_connection_status();

    /// <summary>
    /// These request externs return only an int. The user records themselves are read through the
    /// separate get externs further down, and the int reaches the caller unchanged.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_request_app_friends();

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_request_current_user();

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_request_non_app_friends();

    /// <summary>
    /// long[] is blittable, so the marshaller pins the array instead of copying it. The pin lasts
    /// only for the call, so native code cannot rely on the pointer afterwards. numCoreUserIds must
    /// not exceed the array's length.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_request_users([In] long[] coreUserIds, uint numCoreUserIds);

    /// <summary>
    /// The count and by-index externs both take userFlagMask. An enumeration that walks indices 0
    /// to count-1 has to pass the same mask to each, or the index range and the indexed set can
    /// differ.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_graph_get_user_count(uint userFlagMask);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_get_user_by_index(uint index, uint userFlagMask);

    /// <summary>
    /// On the graph side, user ids are 32-bit ints: the get-current-user and get-user-by-index
    /// externs return them, and the user-data, relationship, avatar and messaging externs take
    /// them. Core user ids, passed as long, are a separate 64-bit space.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_get_current_user();

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_get_sign_in_source();

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_user_data(int userId);

    [DllImport(ValleMex.libraryName)]
    private static extern UserRelationship ksdk_graph_get_user_relationship(int userId);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_user_data_by_core_user_id(long coreUserId);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_validate_credentials([MarshalAs(UnmanagedType.LPStr), In] string email, [MarshalAs(UnmanagedType.LPStr), In] string password);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_account();

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_kingdom_query_email_availability([MarshalAs(UnmanagedType.LPStr), In] string email);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_kingdom_update_credentials([MarshalAs(UnmanagedType.LPStr), In] string email, [MarshalAs(UnmanagedType.LPStr), In] string password);

    /// <summary>
    /// All four strings are marshalled independently. A null name or avatarurl reaches native code
    /// as a null pointer, not as an empty string.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_kingdom_login([MarshalAs(UnmanagedType.LPStr), In] string email, [MarshalAs(UnmanagedType.LPStr), In] string password, [MarshalAs(UnmanagedType.LPStr), In] string name, [MarshalAs(UnmanagedType.LPStr), In] string avatarurl);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_kingdom_update_social_user([MarshalAs(UnmanagedType.LPStr), In] string firstname, [MarshalAs(UnmanagedType.LPStr), In] string lastname, [MarshalAs(UnmanagedType.LPStr), In] string avatarurl);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_logout();

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_kingdom_retrieve_password([MarshalAs(UnmanagedType.LPStr), In] string email);

    /// <summary>
    /// All five parameters are strings, so their position alone ties each value to its meaning. A
    /// caller that swaps, for example, firstname and lastname still compiles.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_kingdom_update_credentials_social_user([MarshalAs(UnmanagedType.LPStr), In] string fullname, [MarshalAs(UnmanagedType.LPStr), In] string firstname, [MarshalAs(UnmanagedType.LPStr), In] string lastname, [MarshalAs(UnmanagedType.LPStr), In] string email, [MarshalAs(UnmanagedType.LPStr), In] string password);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_add_friend(long coreUserId, [In] FriendMedium medium, [MarshalAs(UnmanagedType.LPStr), In] string details);

    /// <summary>
    /// The removal reason comes before the medium here, while ksdk_graph_add_friend takes only the
    /// medium. The two externs are not argument-for-argument alike.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_remove_friend(long coreUserId, [In] FriendRemovalReason reason, [In] FriendMedium medium, [MarshalAs(UnmanagedType.LPStr), In] string details);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_refresh_balance();

    /// <summary>
    /// amount is a signed int here, so a negative value can be sent as is. By contrast,
    /// ksdk_graph_consume_item takes its amount as uint.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_add_currency([MarshalAs(UnmanagedType.LPStr), In] string currencyType, int amount, [MarshalAs(UnmanagedType.LPStr), In] string transactionDetails);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_get_balance([MarshalAs(UnmanagedType.LPStr), In] string currencyType);

    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_graph_get_inventory_item_count();

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_inventory_item_by_index(uint index);

    /// <summary>
    /// Because amount is uint, a caller holding a signed count has to convert it before calling
    /// GraphConsumeItem.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_consume_item([MarshalAs(UnmanagedType.LPStr), In] string type, uint amount, [MarshalAs(UnmanagedType.LPStr), In] string details);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_request_messages();

    /// <summary>
    /// Count and by-index both take messageType. Indices below the count returned for one type are
    /// only meaningful when the same type is passed to ksdk_graph_get_message_by_index.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_graph_get_message_count([In] GraphMessageType messageType);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_message_by_index(uint index, [In] GraphMessageType messageType);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_graph_delete_message(uint messageId);

    /// <summary>
    /// The sender comes back as the same int user id that ksdk_graph_get_user_data and
    /// ksdk_graph_get_user_relationship accept.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_get_message_sender(uint messageId);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_message_type(uint messageId);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_message_data(uint messageId);

    /// <summary>
    /// Type, data and extra each return a pointer that the wrappers turn into a string. Extra also
    /// needs a key, sent as a temporary native string.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_message_extra(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string key);

    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_graph_can_send_message_to(int recipient);

    /// <summary>
    /// recipients holds int graph user ids and is pinned for the call. numRecipients tells native
    /// code how many to read, so it must not exceed recipients.Length.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_send_message([In] GraphMessageOutgoing message, [In] int[] recipients, uint numRecipients);

    /// <summary>
    /// KeyValuePair here has no type arguments, so it cannot be the generic
    /// System.Collections.Generic struct; it is this library's own type. numExtras gives the
    /// element count native code reads from extras.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_send_app_invite([In] GraphAppInvite appInvite, [In] KeyValuePair[] extras, uint numExtras);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_avatar_url(int userId, [MarshalAs(UnmanagedType.LPStr), In] string sizeHint);

    /// <summary>
    /// This returns void, so the request gives no status. The avatars are read afterwards through
    /// the count and by-index externs that follow.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_graph_request_selectable_avatars();

    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_graph_get_selectable_avatar_count();

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_graph_get_selectable_avatar_by_index(uint avatarIndex);

    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_graph_facebook_has_permission([In] GraphFacebookPermission permission);

    /// <summary>
    /// permissions is an array of GraphFacebookPermission values with an explicit size. As with the
    /// other array externs, size must stay within the array's length.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_graph_facebook_extend_permissions([In] GraphFacebookPermission[] permissions, uint size);

    /// <summary>
    /// Both method and parameters travel as single strings. Any JSON-RPC parameter structure has to
    /// be serialized to text by the caller before JsonRpcInvoke.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_json_rpc_invoke([MarshalAs(UnmanagedType.LPStr), In] string method, [MarshalAs(UnmanagedType.LPStr), In] string parameters);

    /// <summary>
    /// Both inputs are uint and the result uses the default 4-byte bool marshalling, so context and
    /// placementHint can be swapped without a compile error.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_service_process_query(uint context, uint placementHint);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message(uint messageId);

    /// <summary>
    /// serviceId, the int provider and the providerId string together select a message, as an
    /// alternative to a uint messageId.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_by_service_id(uint serviceId, int provider, [MarshalAs(UnmanagedType.LPStr), In] string providerId);

    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_service_get_sub_message_count(uint messageId);

    /// <summary>
    /// The result is a uint, the same type every ksdk_service message extern takes as messageId.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_service_get_sub_message_by_index(uint messageId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_text(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string textKey);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_resource_file_path(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string resourceKey);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_resource_fallback_file_path(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string resourceKey);

    /// <summary>
    /// Reports through a bool whether the resource for resourceKey is a fallback. This pairs with
    /// the fallback-path extern above, which takes the same two arguments.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_service_is_message_resource_fallback(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string resourceKey);

    [DllImport(ValleMex.libraryName)]
    private static extern ServiceActionUiBehaviour ksdk_service_get_message_action_ui_behaviour(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string actionKey);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_provider_data(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string providerDataKey);

    /// <summary>
    /// The counts in this section bound the by-index externs beside them. For example, property
    /// names and values accept indices from 0 up to the property count minus one.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_service_get_message_property_count(uint messageId);

    /// <summary>
    /// Name and value are separate exports that share one index, so a pair is read by calling both
    /// with the same index.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_property_name(uint messageId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_property_value(uint messageId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_service_get_message_asset_count(uint messageId);

    /// <summary>
    /// Asset URL and asset file path are likewise indexed in parallel, bounded by
    /// ksdk_service_get_message_asset_count.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_asset_url(uint messageId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_asset_file_path(uint messageId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_service_get_message_text_count(uint messageId);

    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_service_get_message_resource_count(uint messageId);

    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_service_get_message_action_count(uint messageId);

    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_service_get_message_provider_data_count(uint messageId);

    /// <summary>
    /// Each key extern returns a string that the matching by-key extern above accepts. For example,
    /// a text key from here can be passed as textKey to ksdk_service_get_message_text.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_text_key(uint messageId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_resource_key(uint messageId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_action_key(uint messageId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_message_provider_data_key(uint messageId, uint index);

    /// <summary>
    /// The two bools are adjacent and each marshals as a 4-byte integer. Their order, isIconTouch
    /// and then success, has to match the native signature exactly.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_on_message_shown(uint messageId, bool isIconTouch, bool success);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_on_message_action(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string actionKey);

    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_service_is_message_action_executing(uint messageId, [MarshalAs(UnmanagedType.LPStr), In] string actionKey);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_on_message_icon_removed(uint messageId);

    /// <summary>
    /// error is a plain int, and resourceKey names which resource it concerns, marshalled like the
    /// other key strings.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_notify_views_error(uint messageId, int error, [MarshalAs(UnmanagedType.LPStr), In] string resourceKey);

    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_service_has_debug_message();

    /// <summary>
    /// [In] tells the marshaller to copy this argument only toward native code.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_get_next_request_info([In] ServiceNextRequestInfo nextRequestInfo);

    /// <summary>
    /// Both server-time calls return a 64-bit value read straight into a long, with no conversion
    /// to DateTime.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_service_get_current_server_time();

    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_service_get_last_request_server_time();

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_retrieve_debug_info([In] ServiceDebugInfo info);

    /// <summary>
    /// The debug externs pair an index with an info argument. The index range comes from the native
    /// side, and nothing in C# bounds it.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_get_message_debug_info(uint index, [In] ServiceMessageDebugInfo info);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_get_property_debug_info(uint index, [In] ServicePropertyDebugInfo info);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_get_parameters([In] ServiceParameters info);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_endpoint();

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_request_messages();

    /// <summary>
    /// cleanupFrequencies is marshalled as a 4-byte bool, and the Result goes back to
    /// ServiceCleanup unchanged.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_cleanup(bool cleanupFrequencies);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_request_abtest_manager_sync();

    /// <summary>
    /// The game-button externs all key on messageId, the same uint the other service message
    /// externs use.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_on_game_button_clicked(uint messageId);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_service_remove_game_button(uint messageId);

    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_service_is_game_button_ready(uint messageId);

    /// <summary>
    /// Get returns a pointer turned into a string by ServiceGetProperty. Set returns void, so a
    /// failed set is not visible from C#.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_service_get_property([MarshalAs(UnmanagedType.LPStr), In] string name);

    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_service_set_property([MarshalAs(UnmanagedType.LPStr), In] string name, [MarshalAs(UnmanagedType.LPStr), In] string value);

    /// <summary>
    /// Maps a 32-bit productId to a 64-bit value, so the two product ids must not be mixed up: one
    /// is uint, the other long.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_store_get_king_product_id(uint productId);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_store_get_product_part_by_index(uint productId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_store_request_products();

    [DllImport(ValleMex.libraryName)]
    private static extern bool ksdk_store_is_initialized();

    /// <summary>
    /// The product count bounds ksdk_store_get_product_info_by_index. Lookup by id goes through the
    /// separate by_id export.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_store_get_product_info_count();

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_store_get_product_info_by_index(uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_store_get_product_info_by_id(uint productId);

    /// <summary>
    /// The 64-bit purchase result has the same type as the purchaseId that the two
    /// purchased-product externs below take.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_store_purchase(uint productId, [MarshalAs(UnmanagedType.LPStr), In] string placement);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_store_get_purchased_product_info(long purchaseId);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_store_get_purchased_product_part_by_index(long purchaseId, uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_get_version();

    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_set_log_level([In] LogLevel logLevel);

    /// <summary>
    /// initData is marshalled as an array with an explicit size. The marshaller does not check size
    /// against initData.Length.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_init([In] InitParameter[] initData, uint size);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_destroy();

    /// <summary>
    /// The four app lifecycle externs take and return nothing, so none of these notifications can
    /// report failure to C#.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_on_app_start();

    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_on_app_pause();

    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_on_app_resume();

    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_on_app_terminate();

    /// <summary>
    /// url is a temporary native string, and extras follows the same array-plus-count rule as the
    /// app-invite extern above.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_on_app_invoked([MarshalAs(UnmanagedType.LPStr), In] string url, [In] KeyValuePair[] extras, uint extrasSize);

    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_update();

    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_get_install_id();

    /// <summary>
    /// Returns the same 64-bit width as the core user ids the graph externs take.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_get_core_user_id();

    /// <summary>
    /// The native hash sees the marshalled byte form of text, not the UTF-16 characters of the C#
    /// string.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_calculate_hash([MarshalAs(UnmanagedType.LPStr), In] string text);

    /// <summary>
    /// eventId is 64 bits, the same width as the eventId taken by ksdk_analytics_track_event.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern void ksdk_liveop_cleanup(long eventId);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_gifting_set_retry_strategy([In] GiftingRetryStrategy retryStrategy);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_gifting_set_icon_state([In] GiftingIconState iconState);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_gifting_set_gift_notifications_enabled_until_next_transition(bool enabled);

    /// <summary>
    /// trustedSource is sent as a 4-byte bool, and the result comes back typed as
    /// GiftingInsertGiftResult rather than Result.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern GiftingInsertGiftResult ksdk_gifting_insert_gift([MarshalAs(UnmanagedType.LPStr), In] string giftingDeeplink, bool trustedSource);

    /// <summary>
    /// giftInfo is marked [In], so the marshaller copies it only toward native code.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_gifting_parse_gift_info_from_deeplink([MarshalAs(UnmanagedType.LPStr), In] string giftingDeeplink, [In] GiftingGiftInfo giftInfo);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_gifting_check_gift_deeplink_claim_allowed([MarshalAs(UnmanagedType.LPStr), In] string giftingDeeplink);

    /// <summary>
    /// The claim-prepared and claim-ending-prepared externs both take the same uint claimId.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_gifting_game_driven_claim_prepared(uint claimId);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_gifting_game_driven_claim_ending_prepared(uint claimId);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_connect();

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_disconnect();

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_join_room_default_discriminator([In] MultiplayerDefaultRoomDiscriminator roomDescription);

    /// <summary>
    /// The discriminator string goes out null-terminated, and a separate 64-bit length goes with
    /// it. The wrapper does not compute that length from the string.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_join_room_custom_discriminator([MarshalAs(UnmanagedType.LPStr), In] string roomDiscriminator, long roomDiscriminatorLen);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_leave_current_room();

    /// <summary>
    /// userId is a long here, matching the values returned by ksdk_multiplayer_get_user_id and
    /// ksdk_multiplayer_get_client_by_index. Graph user ids, by contrast, are int.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_send_message([In] MultiplayerMessage message, long userId, bool requireAck);

    /// <summary>
    /// The to-all, to-others and game variants share one shape, a message plus a requireAck bool,
    /// and differ only in which native export they call.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_send_message_to_all([In] MultiplayerMessage message, bool requireAck);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_send_message_to_others([In] MultiplayerMessage message, bool requireAck);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_send_game_message([In] MultiplayerMessage message, bool requireAck);

    [DllImport(ValleMex.libraryName)]
    private static extern MultiplayerConnectionState ksdk_multiplayer_get_connection_state();

    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_multiplayer_get_user_id();

    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_multiplayer_get_room_id();

    /// <summary>
    /// Client count bounds the index for ksdk_multiplayer_get_client_by_index, which returns the
    /// 64-bit id of that client.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern uint ksdk_multiplayer_get_client_count();

    [DllImport(ValleMex.libraryName)]
    private static extern long ksdk_multiplayer_get_client_by_index(uint index);

    [DllImport(ValleMex.libraryName)]
    private static extern int ksdk_multiplayer_get_last_round_trip_time();

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_get_connection_info([In] MultiplayerConnectionInfo connectionInfo);

    /// <summary>
    /// userIds is pinned like the other long[] arguments, and numUserIds must not exceed its
    /// length.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_multiplayer_get_client_statuses([In] long[] userIds, uint numUserIds);

    /// <summary>
    /// The file descriptor is passed in, and the loaded text comes back as a pointer that
    /// PersistenceLoadText converts with AsString.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_persistence_load_text([In] PersistenceFileDescriptor fileDescriptor);

    [DllImport(ValleMex.libraryName)]
    private static extern Result ksdk_persistence_save_text([In] PersistenceFileDescriptor fileDescriptor, [MarshalAs(UnmanagedType.LPStr), In] string content);

    /// <summary>
    /// Returns a raw pointer to native event memory. PollEvent reads that memory directly instead
    /// of passing it through As&lt;T&gt;.
    /// </summary>
    [DllImport(ValleMex.libraryName)]
    private static extern IntPtr ksdk_poll_event();

    public static Result AnalyticsTrackCustom(string method, string parameters)
    {
      return ValleMex.ksdk_analytics_track_custom(method, parameters);
    }

    public static Result AnalyticsTrackEvent(long eventId, string parameters)
    {
      return ValleMex.ksdk_analytics_track_event(eventId, parameters);
    }

    public static Result AnalyticsInitCrashData(long timeStamp)
    {
      return ValleMex.ksdk_analytics_init_crash_data(timeStamp);
    }

    public static Result AnalyticsAddCrashDataVersion(string component, string version)
    {
      return ValleMex.ksdk_analytics_add_crash_data_version(component, version);
    }

    public static Result AnalyticsAddCrashDataInfo(AnalyticsCrashInfoIdentifier identifier, string value)
    {
      return ValleMex.ksdk_analytics_add_crash_data_info(identifier, value);
    }

    public static Result AnalyticsAddCrashDataLogMessage(string message)
    {
      return ValleMex.ksdk_analytics_add_crash_data_log_message(message);
    }

    public static int AnalyticsSendCrashData()
    {
      return ValleMex.ksdk_analytics_send_crash_data();
    }

    public static uint AnalyticsGetUserAbCase(string testName)
    {
      return ValleMex.ksdk_analytics_get_user_ab_case(testName);
    }

    public static int DdsRequestProductData(DdsStatePair[] state, uint size)
    {
      return ValleMex.ksdk_dds_request_product_data(state, size);
    }

    /// <summary>
    /// AsString converts the native pointer. What a null pointer becomes is decided inside
    /// AsString, not in this method.
    /// </summary>
    public static string DdsGetProductData()
    {
      return ValleMex.ksdk_dds_get_product_data().AsString();
    }

    public static long DdsPurchase(uint productId, string trackingId, string placement)
    {
      return ValleMex.ksdk_dds_purchase(productId, trackingId, placement);
    }

    public static string DdsGetPurchasedProductData(uint productId)
    {
      return ValleMex.ksdk_dds_get_purchased_product_data(productId).AsString();
    }

    public static string DdsTrackStoreDisplayedToUser(uint storeId, int guiId, int guiElementId)
    {
      return ValleMex.ksdk_dds_track_store_displayed_to_user(storeId, guiId, guiElementId).AsString();
    }

    public static void DdsTrackStoreClosed(int guiId, int guiElementId, string trackingId)
    {
      ValleMex.ksdk_dds_track_store_closed(guiId, guiElementId, trackingId);
    }

    public static int DynamicStoreRequestProducts(uint storeId)
    {
      return ValleMex.ksdk_dynamic_store_request_products(storeId);
    }

    /// <summary>
    /// The nullable return type comes straight from As&lt;T&gt;. This method adds no check of its
    /// own before or after the conversion.
    /// </summary>
    public static DynamicStoreProductSetInfo? DynamicStoreGetProductSetInfo(uint storeId)
    {
      return ValleMex.ksdk_dynamic_store_get_product_set_info(storeId).As<DynamicStoreProductSetInfo>();
    }

    public static long DynamicStorePurchase(uint productId, string purchaseReference)
    {
      return ValleMex.ksdk_dynamic_store_purchase(productId, purchaseReference);
    }

    public static DynamicStoreProductInfo? DynamicStoreGetProductInfoByIndex(uint storeId, uint index)
    {
      return ValleMex.ksdk_dynamic_store_get_product_info_by_index(storeId, index).As<DynamicStoreProductInfo>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetProductSetDisplayPropertyByIndex(uint storeId, uint index)
    {
      return ValleMex.ksdk_dynamic_store_get_product_set_display_property_by_index(storeId, index).As<DynamicStoreDisplayProperty>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetProductSetDisplayProperty(uint storeId, string propertyKey)
    {
      return ValleMex.ksdk_dynamic_store_get_product_set_display_property(storeId, propertyKey).As<DynamicStoreDisplayProperty>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetProductDisplayPropertyByIndex(uint productId, uint index)
    {
      return ValleMex.ksdk_dynamic_store_get_product_display_property_by_index(productId, index).As<DynamicStoreDisplayProperty>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetProductDisplayProperty(uint productId, string propertyKey)
    {
      return ValleMex.ksdk_dynamic_store_get_product_display_property(productId, propertyKey).As<DynamicStoreDisplayProperty>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetProductPartDisplayPropertyByIndex(uint productId, uint productPartIndex, uint propertyIndex)
    {
      return ValleMex.ksdk_dynamic_store_get_product_part_display_property_by_index(productId, productPartIndex, propertyIndex).As<DynamicStoreDisplayProperty>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetProductPartDisplayProperty(uint productId, uint productPartIndex, string propertyKey)
    {
      return ValleMex.ksdk_dynamic_store_get_product_part_display_property(productId, productPartIndex, propertyKey).As<DynamicStoreDisplayProperty>();
    }

    /// <summary>
    /// The returned string can be handed unchanged to DynamicStorePurchase as its
    /// purchaseReference.
    /// </summary>
    public static string DynamicStoreGeneratePurchaseReference(uint storeId)
    {
      return ValleMex.ksdk_dynamic_store_generate_purchase_reference(storeId).AsString();
    }

    public static int DynamicStoreIsAvailable(uint storeId)
    {
      return ValleMex.ksdk_dynamic_store_is_available(storeId);
    }

    public static DynamicStoreProductPart? DynamicStoreGetProductPartByIndex(uint productId, uint index)
    {
      return ValleMex.ksdk_dynamic_store_get_product_part_by_index(productId, index).As<DynamicStoreProductPart>();
    }

    public static DynamicStoreProductInfo? DynamicStoreGetPurchasedProductInfo(uint productId)
    {
      return ValleMex.ksdk_dynamic_store_get_purchased_product_info(productId).As<DynamicStoreProductInfo>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetPurchasedProductDisplayPropertyByIndex(uint productId, uint index)
    {
      return ValleMex.ksdk_dynamic_store_get_purchased_product_display_property_by_index(productId, index).As<DynamicStoreDisplayProperty>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetPurchasedProductDisplayProperty(uint productId, string propertyKey)
    {
      return ValleMex.ksdk_dynamic_store_get_purchased_product_display_property(productId, propertyKey).As<DynamicStoreDisplayProperty>();
    }

    public static DynamicStoreProductPart? DynamicStoreGetPurchasedProductPartByIndex(uint productId, uint index)
    {
      return ValleMex.ksdk_dynamic_store_get_purchased_product_part_by_index(productId, index).As<DynamicStoreProductPart>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetPurchasedProductPartDisplayPropertyByIndex(uint productId, uint productPartIndex, uint propertyIndex)
    {
      return ValleMex.ksdk_dynamic_store_get_purchased_product_part_display_property_by_index(productId, productPartIndex, propertyIndex).As<DynamicStoreDisplayProperty>();
    }

    public static DynamicStoreDisplayProperty? DynamicStoreGetPurchasedProductPartDisplayProperty(uint productId, uint productPartIndex, string propertyKey)
    {
      return ValleMex.ksdk_dynamic_store_get_purchased_product_part_display_property(productId, productPartIndex, propertyKey).As<DynamicStoreDisplayProperty>();
    }

    public static bool GraphHasCapability(GraphCapability capability)
    {
      return ValleMex.ksdk_graph_has_capability(capability);
    }

    public static Result GraphSetAutoConnectRetries(bool enabled)
    {
      return ValleMex.ksdk_graph_set_auto_connect_retries(enabled);
    }

    public static int GraphConnect(SigninNetwork signinNetwork)
    {
      return ValleMex.ksdk_graph_connect(signinNetwork);
    }

    public static ConnectionStatus GraphGetConnectionStatus()
    {
      return ValleMex.ksdk_graph_get_connection_status();
    }

    public static int GraphRequestAppFriends()
    {
      return ValleMex.ksdk_graph_request_app_friends();
    }

    public static int GraphRequestCurrentUser()
    {
      return ValleMex.ksdk_graph_request_current_user();
    }

    public static int GraphRequestNonAppFriends()
    {
      return ValleMex.ksdk_graph_request_non_app_friends();
    }

    public static int GraphRequestUsers(long[] coreUserIds, uint numCoreUserIds)
    {
      return ValleMex.ksdk_graph_request_users(coreUserIds, numCoreUserIds);
    }

    public static uint GraphGetUserCount(uint userFlagMask)
    {
      return ValleMex.ksdk_graph_get_user_count(userFlagMask);
    }

    /// <summary>
    /// index should stay below what GraphGetUserCount returns for the same userFlagMask. Nothing
    /// here checks it before the native call.
    /// </summary>
    public static int GraphGetUserByIndex(uint index, uint userFlagMask)
    {
      return ValleMex.ksdk_graph_get_user_by_index(index, userFlagMask);
    }

    public static int GraphGetCurrentUser()
    {
      return ValleMex.ksdk_graph_get_current_user();
    }

    public static int GraphGetSignInSource()
    {
      return ValleMex.ksdk_graph_get_sign_in_source();
    }

    /// <summary>
    /// userId can come from GraphGetCurrentUser, GraphGetUserByIndex or GraphGetMessageSender,
    /// since all three return this same int type.
    /// </summary>
    public static UserData? GraphGetUserData(int userId)
    {
      return ValleMex.ksdk_graph_get_user_data(userId).As<UserData>();
    }

    public static UserRelationship GraphGetUserRelationship(int userId)
    {
      return ValleMex.ksdk_graph_get_user_relationship(userId);
    }

    public static UserData? GraphGetUserDataByCoreUserId(long coreUserId)
    {
      return ValleMex.ksdk_graph_get_user_data_by_core_user_id(coreUserId).As<UserData>();
    }

    public static int GraphValidateCredentials(string email, string password)
    {
      return ValleMex.ksdk_graph_validate_credentials(email, password);
    }

    public static Account? GraphGetAccount()
    {
      return ValleMex.ksdk_graph_get_account().As<Account>();
    }

    public static int GraphKingdomQueryEmailAvailability(string email)
    {
      return ValleMex.ksdk_graph_kingdom_query_email_availability(email);
    }

    public static int GraphKingdomUpdateCredentials(string email, string password)
    {
      return ValleMex.ksdk_graph_kingdom_update_credentials(email, password);
    }

    public static int GraphKingdomLogin(string email, string password, string name, string avatarurl)
    {
      return ValleMex.ksdk_graph_kingdom_login(email, password, name, avatarurl);
    }

    public static int GraphKingdomUpdateSocialUser(string firstname, string lastname, string avatarurl)
    {
      return ValleMex.ksdk_graph_kingdom_update_social_user(firstname, lastname, avatarurl);
    }

    public static int GraphLogout()
    {
      return ValleMex.ksdk_graph_logout();
    }

    public static int GraphKingdomRetrievePassword(string email)
    {
      return ValleMex.ksdk_graph_kingdom_retrieve_password(email);
    }

    public static int GraphKingdomUpdateCredentialsSocialUser(string fullname, string firstname, string lastname, string email, string password)
    {
      return ValleMex.ksdk_graph_kingdom_update_credentials_social_user(fullname, firstname, lastname, email, password);
    }

    public static int GraphAddFriend(long coreUserId, FriendMedium medium, string details)
    {
      return ValleMex.ksdk_graph_add_friend(coreUserId, medium, details);
    }

    public static int GraphRemoveFriend(long coreUserId, FriendRemovalReason reason, FriendMedium medium, string details)
    {
      return ValleMex.ksdk_graph_remove_friend(coreUserId, reason, medium, details);
    }

    public static int GraphRefreshBalance()
    {
      return ValleMex.ksdk_graph_refresh_balance();
    }

    public static int GraphAddCurrency(string currencyType, int amount, string transactionDetails)
    {
      return ValleMex.ksdk_graph_add_currency(currencyType, amount, transactionDetails);
    }

    public static int GraphGetBalance(string currencyType)
    {
      return ValleMex.ksdk_graph_get_balance(currencyType);
    }

    public static uint GraphGetInventoryItemCount()
    {
      return ValleMex.ksdk_graph_get_inventory_item_count();
    }

    public static InventoryItem? GraphGetInventoryItemByIndex(uint index)
    {
      return ValleMex.ksdk_graph_get_inventory_item_by_index(index).As<InventoryItem>();
    }

    public static int GraphConsumeItem(string type, uint amount, string details)
    {
      return ValleMex.ksdk_graph_consume_item(type, amount, details);
    }

    public static int GraphRequestMessages()
    {
      return ValleMex.ksdk_graph_request_messages();
    }

    public static uint GraphGetMessageCount(GraphMessageType messageType)
    {
      return ValleMex.ksdk_graph_get_message_count(messageType);
    }

    public static GraphMessageIncoming? GraphGetMessageByIndex(uint index, GraphMessageType messageType)
    {
      return ValleMex.ksdk_graph_get_message_by_index(index, messageType).As<GraphMessageIncoming>();
    }

    public static Result GraphDeleteMessage(uint messageId)
    {
      return ValleMex.ksdk_graph_delete_message(messageId);
    }

    public static int GraphGetMessageSender(uint messageId)
    {
      return ValleMex.ksdk_graph_get_message_sender(messageId);
    }

    public static string GraphGetMessageType(uint messageId)
    {
      return ValleMex.ksdk_graph_get_message_type(messageId).AsString();
    }

    public static string GraphGetMessageData(uint messageId)
    {
      return ValleMex.ksdk_graph_get_message_data(messageId).AsString();
    }

    public static string GraphGetMessageExtra(uint messageId, string key)
    {
      return ValleMex.ksdk_graph_get_message_extra(messageId, key).AsString();
    }

    public static bool GraphCanSendMessageTo(int recipient)
    {
      return ValleMex.ksdk_graph_can_send_message_to(recipient);
    }

    /// <summary>
    /// numRecipients is forwarded as given, not computed from recipients.Length, so a value larger
    /// than the array makes native code read past it.
    /// </summary>
    public static int GraphSendMessage(GraphMessageOutgoing message, int[] recipients, uint numRecipients)
    {
      return ValleMex.ksdk_graph_send_message(message, recipients, numRecipients);
    }

    public static int GraphSendAppInvite(GraphAppInvite appInvite, KeyValuePair[] extras, uint numExtras)
    {
      return ValleMex.ksdk_graph_send_app_invite(appInvite, extras, numExtras);
    }

    public static string GraphGetAvatarUrl(int userId, string sizeHint)
    {
      return ValleMex.ksdk_graph_get_avatar_url(userId, sizeHint).AsString();
    }

    public static void GraphRequestSelectableAvatars()
    {
      ValleMex.ksdk_graph_request_selectable_avatars();
    }

    public static uint GraphGetSelectableAvatarCount()
    {
      return ValleMex.ksdk_graph_get_selectable_avatar_count();
    }

    public static Avatar? GraphGetSelectableAvatarByIndex(uint avatarIndex)
    {
      return ValleMex.ksdk_graph_get_selectable_avatar_by_index(avatarIndex).As<Avatar>();
    }

    public static bool GraphFacebookHasPermission(GraphFacebookPermission permission)
    {
      return ValleMex.ksdk_graph_facebook_has_permission(permission);
    }

    public static int GraphFacebookExtendPermissions(GraphFacebookPermission[] permissions, uint size)
    {
      return ValleMex.ksdk_graph_facebook_extend_permissions(permissions, size);
    }

    public static int JsonRpcInvoke(string method, string parameters)
    {
      return ValleMex.ksdk_json_rpc_invoke(method, parameters);
    }

    public static bool ServiceProcessQuery(uint context, uint placementHint)
    {
      return ValleMex.ksdk_service_process_query(context, placementHint);
    }

    public static ServiceMessage? ServiceGetMessage(uint messageId)
    {
      return ValleMex.ksdk_service_get_message(messageId).As<ServiceMessage>();
    }

    public static ServiceMessage? ServiceGetMessageByServiceId(uint serviceId, int provider, string providerId)
    {
      return ValleMex.ksdk_service_get_message_by_service_id(serviceId, provider, providerId).As<ServiceMessage>();
    }

    public static uint ServiceGetSubMessageCount(uint messageId)
    {
      return ValleMex.ksdk_service_get_sub_message_count(messageId);
    }

    public static uint ServiceGetSubMessageByIndex(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_sub_message_by_index(messageId, index);
    }

    /// <summary>
    /// textKey can come from ServiceGetMessageTextKey for indices below ServiceGetMessageTextCount.
    /// Both the key and the text come back through AsString.
    /// </summary>
    public static string ServiceGetMessageText(uint messageId, string textKey)
    {
      return ValleMex.ksdk_service_get_message_text(messageId, textKey).AsString();
    }

    public static string ServiceGetMessageResourceFilePath(uint messageId, string resourceKey)
    {
      return ValleMex.ksdk_service_get_message_resource_file_path(messageId, resourceKey).AsString();
    }

    public static string ServiceGetMessageResourceFallbackFilePath(uint messageId, string resourceKey)
    {
      return ValleMex.ksdk_service_get_message_resource_fallback_file_path(messageId, resourceKey).AsString();
    }

    public static bool ServiceIsMessageResourceFallback(uint messageId, string resourceKey)
    {
      return ValleMex.ksdk_service_is_message_resource_fallback(messageId, resourceKey);
    }

    public static ServiceActionUiBehaviour ServiceGetMessageActionUiBehaviour(uint messageId, string actionKey)
    {
      return ValleMex.ksdk_service_get_message_action_ui_behaviour(messageId, actionKey);
    }

    public static string ServiceGetMessageProviderData(uint messageId, string providerDataKey)
    {
      return ValleMex.ksdk_service_get_message_provider_data(messageId, providerDataKey).AsString();
    }

    public static uint ServiceGetMessagePropertyCount(uint messageId)
    {
      return ValleMex.ksdk_service_get_message_property_count(messageId);
    }

    /// <summary>
    /// Pairs with ServiceGetMessagePropertyValue: calling both with the same messageId and index
    /// yields one name and value.
    /// </summary>
    public static string ServiceGetMessagePropertyName(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_message_property_name(messageId, index).AsString();
    }

    public static string ServiceGetMessagePropertyValue(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_message_property_value(messageId, index).AsString();
    }

    public static uint ServiceGetMessageAssetCount(uint messageId)
    {
      return ValleMex.ksdk_service_get_message_asset_count(messageId);
    }

    public static string ServiceGetMessageAssetUrl(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_message_asset_url(messageId, index).AsString();
    }

    public static string ServiceGetMessageAssetFilePath(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_message_asset_file_path(messageId, index).AsString();
    }

    public static uint ServiceGetMessageTextCount(uint messageId)
    {
      return ValleMex.ksdk_service_get_message_text_count(messageId);
    }

    public static uint ServiceGetMessageResourceCount(uint messageId)
    {
      return ValleMex.ksdk_service_get_message_resource_count(messageId);
    }

    public static uint ServiceGetMessageActionCount(uint messageId)
    {
      return ValleMex.ksdk_service_get_message_action_count(messageId);
    }

    public static uint ServiceGetMessageProviderDataCount(uint messageId)
    {
      return ValleMex.ksdk_service_get_message_provider_data_count(messageId);
    }

    public static string ServiceGetMessageTextKey(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_message_text_key(messageId, index).AsString();
    }

    public static string ServiceGetMessageResourceKey(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_message_resource_key(messageId, index).AsString();
    }

    public static string ServiceGetMessageActionKey(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_message_action_key(messageId, index).AsString();
    }

    public static string ServiceGetMessageProviderDataKey(uint messageId, uint index)
    {
      return ValleMex.ksdk_service_get_message_provider_data_key(messageId, index).AsString();
    }

    public static Result ServiceOnMessageShown(uint messageId, bool isIconTouch, bool success)
    {
      return ValleMex.ksdk_service_on_message_shown(messageId, isIconTouch, success);
    }

    public static Result ServiceOnMessageAction(uint messageId, string actionKey)
    {
      return ValleMex.ksdk_service_on_message_action(messageId, actionKey);
    }

    public static bool ServiceIsMessageActionExecuting(uint messageId, string actionKey)
    {
      return ValleMex.ksdk_service_is_message_action_executing(messageId, actionKey);
    }

    public static Result ServiceOnMessageIconRemoved(uint messageId)
    {
      return ValleMex.ksdk_service_on_message_icon_removed(messageId);
    }

    public static Result ServiceNotifyViewsError(uint messageId, int error, string resourceKey)
    {
      return ValleMex.ksdk_service_notify_views_error(messageId, error, resourceKey);
    }

    public static bool ServiceHasDebugMessage()
    {
      return ValleMex.ksdk_service_has_debug_message();
    }

    public static Result ServiceGetNextRequestInfo(ServiceNextRequestInfo nextRequestInfo)
    {
      return ValleMex.ksdk_service_get_next_request_info(nextRequestInfo);
    }

    public static long ServiceGetCurrentServerTime()
    {
      return ValleMex.ksdk_service_get_current_server_time();
    }

    public static long ServiceGetLastRequestServerTime()
    {
      return ValleMex.ksdk_service_get_last_request_server_time();
    }

    public static Result ServiceRetrieveDebugInfo(ServiceDebugInfo info)
    {
      return ValleMex.ksdk_service_retrieve_debug_info(info);
    }

    public static Result ServiceGetMessageDebugInfo(uint index, ServiceMessageDebugInfo info)
    {
      return ValleMex.ksdk_service_get_message_debug_info(index, info);
    }

    public static Result ServiceGetPropertyDebugInfo(uint index, ServicePropertyDebugInfo info)
    {
      return ValleMex.ksdk_service_get_property_debug_info(index, info);
    }

    public static Result ServiceGetParameters(ServiceParameters info)
    {
      return ValleMex.ksdk_service_get_parameters(info);
    }

    public static string ServiceGetEndpoint()
    {
      return ValleMex.ksdk_service_get_endpoint().AsString();
    }

    public static Result ServiceRequestMessages()
    {
      return ValleMex.ksdk_service_request_messages();
    }

    public static Result ServiceCleanup(bool cleanupFrequencies)
    {
      return ValleMex.ksdk_service_cleanup(cleanupFrequencies);
    }

    public static Result ServiceRequestAbtestManagerSync()
    {
      return ValleMex.ksdk_service_request_abtest_manager_sync();
    }

    public static Result ServiceOnGameButtonClicked(uint messageId)
    {
      return ValleMex.ksdk_service_on_game_button_clicked(messageId);
    }

    public static Result ServiceRemoveGameButton(uint messageId)
    {
      return ValleMex.ksdk_service_remove_game_button(messageId);
    }

    public static bool ServiceIsGameButtonReady(uint messageId)
    {
      return ValleMex.ksdk_service_is_game_button_ready(messageId);
    }

    public static string ServiceGetProperty(string name)
    {
      return ValleMex.ksdk_service_get_property(name).AsString();
    }

    public static void ServiceSetProperty(string name, string value)
    {
      ValleMex.ksdk_service_set_property(name, value);
    }

    public static long StoreGetKingProductId(uint productId)
    {
      return ValleMex.ksdk_store_get_king_product_id(productId);
    }

    public static StoreProductPart? StoreGetProductPartByIndex(uint productId, uint index)
    {
      return ValleMex.ksdk_store_get_product_part_by_index(productId, index).As<StoreProductPart>();
    }

    public static int StoreRequestProducts()
    {
      return ValleMex.ksdk_store_request_products();
    }

    public static bool StoreIsInitialized()
    {
      return ValleMex.ksdk_store_is_initialized();
    }

    public static uint StoreGetProductInfoCount()
    {
      return ValleMex.ksdk_store_get_product_info_count();
    }

    public static StoreProductInfo? StoreGetProductInfoByIndex(uint index)
    {
      return ValleMex.ksdk_store_get_product_info_by_index(index).As<StoreProductInfo>();
    }

    public static StoreProductInfo? StoreGetProductInfoById(uint productId)
    {
      return ValleMex.ksdk_store_get_product_info_by_id(productId).As<StoreProductInfo>();
    }

    public static long StorePurchase(uint productId, string placement)
    {
      return ValleMex.ksdk_store_purchase(productId, placement);
    }

    public static StoreProductInfo? StoreGetPurchasedProductInfo(long purchaseId)
    {
      return ValleMex.ksdk_store_get_purchased_product_info(purchaseId).As<StoreProductInfo>();
    }

    public static StoreProductPart? StoreGetPurchasedProductPartByIndex(long purchaseId, uint index)
    {
      return ValleMex.ksdk_store_get_purchased_product_part_by_index(purchaseId, index).As<StoreProductPart>();
    }

    public static string GetVersion()
    {
      return ValleMex.ksdk_get_version().AsString();
    }

    public static void SetLogLevel(LogLevel logLevel)
    {
      ValleMex.ksdk_set_log_level(logLevel);
    }

    /// <summary>
    /// size is forwarded separately from initData. Passing initData.Length keeps the two
    /// consistent.
    /// </summary>
    public static Result Init(InitParameter[] initData, uint size)
    {
      return ValleMex.ksdk_init(initData, size);
    }

    public static Result Destroy()
    {
      return ValleMex.ksdk_destroy();
    }

    public static void OnAppStart()
    {
      ValleMex.ksdk_on_app_start();
    }

    public static void OnAppPause()
    {
      ValleMex.ksdk_on_app_pause();
    }

    public static void OnAppResume()
    {
      ValleMex.ksdk_on_app_resume();
    }

    public static void OnAppTerminate()
    {
      ValleMex.ksdk_on_app_terminate();
    }

    public static Result OnAppInvoked(string url, KeyValuePair[] extras, uint extrasSize)
    {
      return ValleMex.ksdk_on_app_invoked(url, extras, extrasSize);
    }

    /// <summary>
    /// A thin call into ksdk_update with no arguments or result. Whatever it drives happens inside
    /// the native library.
    /// </summary>
    public static void Update()
    {
      ValleMex.ksdk_update();
    }

    public static string GetInstallId()
    {
      return ValleMex.ksdk_get_install_id().AsString();
    }

    public static long GetCoreUserId()
    {
      return ValleMex.ksdk_get_core_user_id();
    }

    /// <summary>
    /// Because the hash is computed natively over the marshalled bytes, the same C# text yields the
    /// same value only while the marshalling encoding stays the same.
    /// </summary>
    public static uint CalculateHash(string text)
    {
      return ValleMex.ksdk_calculate_hash(text);
    }

    public static void LiveopCleanup(long eventId)
    {
      ValleMex.ksdk_liveop_cleanup(eventId);
    }

    public static Result GiftingSetRetryStrategy(GiftingRetryStrategy retryStrategy)
    {
      return ValleMex.ksdk_gifting_set_retry_strategy(retryStrategy);
    }

    public static Result GiftingSetIconState(GiftingIconState iconState)
    {
      return ValleMex.ksdk_gifting_set_icon_state(iconState);
    }

    public static Result GiftingSetGiftNotificationsEnabledUntilNextTransition(bool enabled)
    {
      return ValleMex.ksdk_gifting_set_gift_notifications_enabled_until_next_transition(enabled);
    }

    public static GiftingInsertGiftResult GiftingInsertGift(string giftingDeeplink, bool trustedSource)
    {
      return ValleMex.ksdk_gifting_insert_gift(giftingDeeplink, trustedSource);
    }

    public static Result GiftingParseGiftInfoFromDeeplink(string giftingDeeplink, GiftingGiftInfo giftInfo)
    {
      return ValleMex.ksdk_gifting_parse_gift_info_from_deeplink(giftingDeeplink, giftInfo);
    }

    public static int GiftingCheckGiftDeeplinkClaimAllowed(string giftingDeeplink)
    {
      return ValleMex.ksdk_gifting_check_gift_deeplink_claim_allowed(giftingDeeplink);
    }

    public static Result GiftingGameDrivenClaimPrepared(uint claimId)
    {
      return ValleMex.ksdk_gifting_game_driven_claim_prepared(claimId);
    }

    public static Result GiftingGameDrivenClaimEndingPrepared(uint claimId)
    {
      return ValleMex.ksdk_gifting_game_driven_claim_ending_prepared(claimId);
    }

    public static Result MultiplayerConnect()
    {
      return ValleMex.ksdk_multiplayer_connect();
    }

    public static Result MultiplayerDisconnect()
    {
      return ValleMex.ksdk_multiplayer_disconnect();
    }

    public static Result MultiplayerJoinRoomDefaultDiscriminator(MultiplayerDefaultRoomDiscriminator roomDescription)
    {
      return ValleMex.ksdk_multiplayer_join_room_default_discriminator(roomDescription);
    }

    /// <summary>
    /// roomDiscriminatorLen is forwarded unchanged. The caller has to supply a length that matches
    /// the marshalled string.
    /// </summary>
    public static Result MultiplayerJoinRoomCustomDiscriminator(string roomDiscriminator, long roomDiscriminatorLen)
    {
      return ValleMex.ksdk_multiplayer_join_room_custom_discriminator(roomDiscriminator, roomDiscriminatorLen);
    }

    public static Result MultiplayerLeaveCurrentRoom()
    {
      return ValleMex.ksdk_multiplayer_leave_current_room();
    }

    public static Result MultiplayerSendMessage(MultiplayerMessage message, long userId, bool requireAck)
    {
      return ValleMex.ksdk_multiplayer_send_message(message, userId, requireAck);
    }

    public static Result MultiplayerSendMessageToAll(MultiplayerMessage message, bool requireAck)
    {
      return ValleMex.ksdk_multiplayer_send_message_to_all(message, requireAck);
    }

    public static Result MultiplayerSendMessageToOthers(MultiplayerMessage message, bool requireAck)
    {
      return ValleMex.ksdk_multiplayer_send_message_to_others(message, requireAck);
    }

    public static Result MultiplayerSendGameMessage(MultiplayerMessage message, bool requireAck)
    {
      return ValleMex.ksdk_multiplayer_send_game_message(message, requireAck);
    }

    public static MultiplayerConnectionState MultiplayerGetConnectionState()
    {
      return ValleMex.ksdk_multiplayer_get_connection_state();
    }

    public static long MultiplayerGetUserId()
    {
      return ValleMex.ksdk_multiplayer_get_user_id();
    }

    public static long MultiplayerGetRoomId()
    {
      return ValleMex.ksdk_multiplayer_get_room_id();
    }

    public static uint MultiplayerGetClientCount()
    {
      return ValleMex.ksdk_multiplayer_get_client_count();
    }

    /// <summary>
    /// index should stay below MultiplayerGetClientCount(). The returned long is comparable with
    /// MultiplayerGetUserId().
    /// </summary>
    public static long MultiplayerGetClientByIndex(uint index)
    {
      return ValleMex.ksdk_multiplayer_get_client_by_index(index);
    }

    public static int MultiplayerGetLastRoundTripTime()
    {
      return ValleMex.ksdk_multiplayer_get_last_round_trip_time();
    }

    public static Result MultiplayerGetConnectionInfo(MultiplayerConnectionInfo connectionInfo)
    {
      return ValleMex.ksdk_multiplayer_get_connection_info(connectionInfo);
    }

    public static Result MultiplayerGetClientStatuses(long[] userIds, uint numUserIds)
    {
      return ValleMex.ksdk_multiplayer_get_client_statuses(userIds, numUserIds);
    }

    public static string PersistenceLoadText(PersistenceFileDescriptor fileDescriptor)
    {
      return ValleMex.ksdk_persistence_load_text(fileDescriptor).AsString();
    }

    public static Result PersistenceSaveText(PersistenceFileDescriptor fileDescriptor, string content)
    {
      return ValleMex.ksdk_persistence_save_text(fileDescriptor, content);
    }

    /// <summary>
    /// Reads one native event and wraps it, or returns null when no event is available. The native
    /// block starts with a 32-bit type tag, and its payload begins right after it. For example, if
    /// ksdk_poll_event returns 0x2000, Type is read from bytes 0x2000 to 0x2003 and Data becomes
    /// 0x2004. The payload is not copied, so Data stays valid only as long as the native block
    /// does.
    /// </summary>
    public static ValleMexEvent PollEvent()
    {
      // The pointer is read directly rather than marshalled into a managed type, so the layout
      // assumption, a 4-byte tag first, lives only in this method.
      IntPtr owner = ValleMex.ksdk_poll_event();
      // A zero pointer means no event and maps to null, so a caller can call PollEvent repeatedly
      // until it returns null. The offset arithmetic runs only for a nonzero pointer, through
      // ToInt64, so it works in both 32-bit and 64-bit processes.
      if (owner == IntPtr.Zero)
        return null;
      else
        return new ValleMexEvent()
        {
          Type = (EventType) Marshal.ReadInt32(owner),
          Data = new IntPtr(owner.ToInt64() + 4L)
        };
    }
  }
}
