/*
 * Stand-in for the native SDK library "vallemex" (the ksdk_* functions that
 * src/ValleMex/ValleMex.cs imports). Not the SDK: plain per-process state, and
 * only the functions the game reaches.
 *
 * - ksdk_init takes the data folder from its PersistentDataPath parameter
 *   (else $GAME_DATA, else ./gamedata). A core user id and an install id are
 *   made once and kept there in vallemex_user.txt.
 * - Requests answer with events: ksdk_poll_event returns them first in, first
 *   out, each as a 4-byte event type followed by its payload, laid out as
 *   StructMarshal reads the C# payload structs (fields in order, no padding).
 *   The memory of a polled event stays valid until the next poll.
 * - ksdk_graph_connect returns a request id; the next ksdk_update completes it
 *   and from then on the connection status reads connected, signed in as the
 *   local user.
 * - Analytics events are appended as lines "<event id> <parameters>" to
 *   analytics.log in the data folder.
 * - The store lists no products and answers every purchase as not paid.
 * - JSON-RPC calls need the remote server: they fail as offline.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <time.h>
#include <unistd.h>

/* Values of the C# enums in src/ValleMex/Enums.cs. */
enum { RESULT_SUCCESS = 0, RESULT_ERROR = 2 };

enum {
    EVENT_GRAPH_CONNECT_COMPLETED = 1,
    EVENT_GRAPH_CONNECTION_STATUS_UPDATED = 2,
    EVENT_JSON_RPC_INVOKE_COMPLETED = 11,
    EVENT_STORE_PRODUCTS_REQUEST_COMPLETED = 14,
    EVENT_STORE_PURCHASE_COMPLETED = 16
};

enum { CONNECTION_DISCONNECTED = 0, CONNECTION_CONNECTING = 1, CONNECTION_CONNECTED = 2 };
enum { CONNECT_RESULT_SUCCESS = 0 };
enum { JSON_RPC_ERROR = 2 };
enum { PRODUCTS_SUCCESS = 0 };
enum { PURCHASE_ERROR = 1 };
enum { CONFIG_KEY_PERSISTENT_DATA_PATH = 11 };

/* InitParameter, as the runtime marshals it (sequential, natural alignment). */
typedef struct {
    int32_t key;
    const char *value;
} ksdk_init_parameter;

/* ConnectionStatus, returned by value. */
typedef struct {
    int32_t connection_state;
    int32_t signin_network;
} ksdk_connection_status;

/* Event payloads, packed as StructMarshal reads them. */
#pragma pack(push, 1)
typedef struct {
    int32_t request_id;
    int32_t result;
} ksdk_connect_completed_event;

typedef struct {
    int32_t request_id;
    int32_t result;
    int32_t json_rpc_error_code;
    const char *json_rpc_error_message;
    const char *response_data;
} ksdk_json_rpc_invoke_completed_event;

typedef struct {
    int32_t request_id;
    int32_t status;
} ksdk_request_products_completed_event;

typedef struct {
    int64_t purchase_id;
    int32_t status;
} ksdk_purchase_completed_event;
#pragma pack(pop)

typedef struct event_node {
    struct event_node *next;
    unsigned char *data;  /* int32 type, then the payload */
    char *owned_string;   /* freed with the event */
} event_node;

static int g_initialized = 0;
static char g_data_dir[4096] = "";
static int64_t g_core_user_id = 0;
static char g_install_id[64] = "";
static int32_t g_connection_state = CONNECTION_DISCONNECTED;
static int32_t g_signin_network = 0;
static int32_t g_next_request_id = 1;

/* Connect requests waiting for the next update. */
static int32_t g_pending_connects[64];
static int g_pending_connect_count = 0;

static event_node *g_queue_head = NULL;
static event_node *g_queue_tail = NULL;
static event_node *g_polled = NULL;

static void free_event(event_node *node)
{
    if (node == NULL) {
        return;
    }
    free(node->owned_string);
    free(node->data);
    free(node);
}

static void clear_events(void)
{
    while (g_queue_head != NULL) {
        event_node *next = g_queue_head->next;
        free_event(g_queue_head);
        g_queue_head = next;
    }
    g_queue_tail = NULL;
    free_event(g_polled);
    g_polled = NULL;
}

static event_node *push_event(int32_t type, const void *payload, size_t size)
{
    event_node *node = calloc(1, sizeof(event_node));
    node->data = malloc(sizeof(int32_t) + size);
    memcpy(node->data, &type, sizeof(int32_t));
    if (size > 0) {
        memcpy(node->data + sizeof(int32_t), payload, size);
    }
    if (g_queue_tail == NULL) {
        g_queue_head = node;
    } else {
        g_queue_tail->next = node;
    }
    g_queue_tail = node;
    return node;
}

static void make_dirs(const char *path)
{
    char buffer[sizeof(g_data_dir)];
    size_t length = strlen(path);
    if (length == 0 || length >= sizeof(buffer)) {
        return;
    }
    memcpy(buffer, path, length + 1);
    for (size_t i = 1; i < length; ++i) {
        if (buffer[i] == '/') {
            buffer[i] = '\0';
            mkdir(buffer, 0755);
            buffer[i] = '/';
        }
    }
    mkdir(buffer, 0755);
}

static void data_file_path(char *out, size_t size, const char *name)
{
    snprintf(out, size, "%s/%s", g_data_dir, name);
}

static void random_bytes(unsigned char *out, size_t size)
{
    FILE *file = fopen("/dev/urandom", "rb");
    size_t got = 0;
    if (file != NULL) {
        got = fread(out, 1, size, file);
        fclose(file);
    }
    if (got < size) {
        srand((unsigned)time(NULL) ^ (unsigned)getpid());
        for (size_t i = got; i < size; ++i) {
            out[i] = (unsigned char)(rand() & 0xff);
        }
    }
}

/* Reads the local user's ids from the data folder, or makes and saves them. */
static void load_user(void)
{
    char path[sizeof(g_data_dir) + 64];
    data_file_path(path, sizeof(path), "vallemex_user.txt");

    long long core_user_id = 0;
    char install_id[64] = "";
    FILE *file = fopen(path, "r");
    if (file != NULL) {
        if (fscanf(file, "%lld %63s", &core_user_id, install_id) != 2) {
            core_user_id = 0;
        }
        fclose(file);
    }

    if (core_user_id <= 0 || install_id[0] == '\0') {
        unsigned char bytes[24];
        random_bytes(bytes, sizeof(bytes));
        uint64_t id = 0;
        for (int i = 0; i < 8; ++i) {
            id = (id << 8) | bytes[i];
        }
        /* Positive, nonzero, and exact as a JSON number. */
        core_user_id = (long long)(id & 0x1FFFFFFFFFFFFFULL);
        if (core_user_id == 0) {
            core_user_id = 1;
        }
        for (int i = 0; i < 16; ++i) {
            snprintf(install_id + 2 * i, 3, "%02x", bytes[8 + i]);
        }
        file = fopen(path, "w");
        if (file != NULL) {
            fprintf(file, "%lld %s\n", core_user_id, install_id);
            fclose(file);
        }
    }

    g_core_user_id = core_user_id;
    snprintf(g_install_id, sizeof(g_install_id), "%s", install_id);
}

static void set_data_dir(const char *path)
{
    if (path == NULL || path[0] == '\0') {
        path = getenv("GAME_DATA");
    }
    if (path == NULL || path[0] == '\0') {
        path = "./gamedata";
    }
    snprintf(g_data_dir, sizeof(g_data_dir), "%s", path);
    make_dirs(g_data_dir);
    load_user();
}

/* Calls made before ksdk_init use the default data folder. */
static void ensure_data_dir(void)
{
    if (g_data_dir[0] == '\0') {
        set_data_dir(NULL);
    }
}

static int32_t append_line(const char *file_name, const char *key, const char *text)
{
    ensure_data_dir();
    char path[sizeof(g_data_dir) + 64];
    data_file_path(path, sizeof(path), file_name);
    FILE *file = fopen(path, "a");
    if (file == NULL) {
        return RESULT_ERROR;
    }
    fprintf(file, "%s %s\n", key, text != NULL ? text : "");
    fclose(file);
    return RESULT_SUCCESS;
}

int32_t ksdk_init(const ksdk_init_parameter *init_data, uint32_t size)
{
    const char *data_dir = NULL;
    for (uint32_t i = 0; i < size; ++i) {
        if (init_data[i].key == CONFIG_KEY_PERSISTENT_DATA_PATH) {
            data_dir = init_data[i].value;
        }
    }
    clear_events();
    g_pending_connect_count = 0;
    g_connection_state = CONNECTION_DISCONNECTED;
    set_data_dir(data_dir);
    g_initialized = 1;
    return RESULT_SUCCESS;
}

int32_t ksdk_destroy(void)
{
    clear_events();
    g_pending_connect_count = 0;
    g_connection_state = CONNECTION_DISCONNECTED;
    g_initialized = 0;
    return RESULT_SUCCESS;
}

void ksdk_on_app_start(void) {}
void ksdk_on_app_pause(void) {}
void ksdk_on_app_resume(void) {}
void ksdk_on_app_terminate(void) {}

/* Completes the connect requests made since the last update. */
void ksdk_update(void)
{
    if (!g_initialized || g_pending_connect_count == 0) {
        return;
    }
    if (g_connection_state != CONNECTION_CONNECTED) {
        g_connection_state = CONNECTION_CONNECTED;
        push_event(EVENT_GRAPH_CONNECTION_STATUS_UPDATED, NULL, 0);
    }
    for (int i = 0; i < g_pending_connect_count; ++i) {
        ksdk_connect_completed_event payload = { g_pending_connects[i], CONNECT_RESULT_SUCCESS };
        push_event(EVENT_GRAPH_CONNECT_COMPLETED, &payload, sizeof(payload));
    }
    g_pending_connect_count = 0;
}

/* The next event, or NULL when none is queued. */
void *ksdk_poll_event(void)
{
    free_event(g_polled);
    g_polled = NULL;
    if (!g_initialized || g_queue_head == NULL) {
        return NULL;
    }
    g_polled = g_queue_head;
    g_queue_head = g_queue_head->next;
    if (g_queue_head == NULL) {
        g_queue_tail = NULL;
    }
    return g_polled->data;
}

const char *ksdk_get_version(void)
{
    return "vallemex-standin-1.0";
}

const char *ksdk_get_install_id(void)
{
    ensure_data_dir();
    return g_install_id;
}

/* 0 until signed in. */
int64_t ksdk_get_core_user_id(void)
{
    return g_connection_state == CONNECTION_CONNECTED ? g_core_user_id : 0;
}

int32_t ksdk_graph_connect(int32_t signin_network)
{
    if (!g_initialized
        || g_pending_connect_count == (int)(sizeof(g_pending_connects) / sizeof(g_pending_connects[0]))) {
        return -1;
    }
    int32_t request_id = g_next_request_id++;
    g_pending_connects[g_pending_connect_count++] = request_id;
    g_signin_network = signin_network;
    if (g_connection_state != CONNECTION_CONNECTED) {
        g_connection_state = CONNECTION_CONNECTING;
    }
    return request_id;
}

ksdk_connection_status ksdk_graph_get_connection_status(void)
{
    ksdk_connection_status status = { g_connection_state, g_signin_network };
    return status;
}

int32_t ksdk_graph_get_sign_in_source(void)
{
    return g_connection_state == CONNECTION_CONNECTED ? g_signin_network : -1;
}

int32_t ksdk_analytics_track_event(int64_t event_id, const char *parameters)
{
    char key[32];
    snprintf(key, sizeof(key), "%lld", (long long)event_id);
    return append_line("analytics.log", key, parameters);
}

int32_t ksdk_analytics_track_custom(const char *method, const char *parameters)
{
    return append_line("analytics.log", method != NULL ? method : "", parameters);
}

/* The game server is remote: every call fails as offline. */
int32_t ksdk_json_rpc_invoke(const char *method, const char *parameters)
{
    (void)method;
    (void)parameters;
    if (!g_initialized) {
        return -1;
    }
    int32_t request_id = g_next_request_id++;
    ksdk_json_rpc_invoke_completed_event payload = { request_id, JSON_RPC_ERROR, 0, NULL, NULL };
    event_node *node = push_event(EVENT_JSON_RPC_INVOKE_COMPLETED, &payload, sizeof(payload));
    node->owned_string = strdup("Offline: no connection to the server");
    memcpy(node->data + sizeof(int32_t) + offsetof(ksdk_json_rpc_invoke_completed_event, json_rpc_error_message),
           &node->owned_string, sizeof(char *));
    return request_id;
}

int32_t ksdk_store_request_products(void)
{
    if (!g_initialized) {
        return -1;
    }
    int32_t request_id = g_next_request_id++;
    ksdk_request_products_completed_event payload = { request_id, PRODUCTS_SUCCESS };
    push_event(EVENT_STORE_PRODUCTS_REQUEST_COMPLETED, &payload, sizeof(payload));
    return request_id;
}

uint32_t ksdk_store_get_product_info_count(void)
{
    return 0;
}

void *ksdk_store_get_product_info_by_index(uint32_t index)
{
    (void)index;
    return NULL;
}

void *ksdk_store_get_product_part_by_index(uint32_t product_id, uint32_t index)
{
    (void)product_id;
    (void)index;
    return NULL;
}

/* Every purchase completes as not paid. */
int64_t ksdk_store_purchase(uint32_t product_id, const char *placement)
{
    (void)product_id;
    (void)placement;
    if (!g_initialized) {
        return -1;
    }
    int64_t purchase_id = g_next_request_id++;
    ksdk_purchase_completed_event payload = { purchase_id, PURCHASE_ERROR };
    push_event(EVENT_STORE_PURCHASE_COMPLETED, &payload, sizeof(payload));
    return purchase_id;
}
