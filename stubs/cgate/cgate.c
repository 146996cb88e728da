/*
 * Stand-in for the native library cgate64, which can't be had here, nor the server it talks to.
 * It exports just the functions that the managed code imports, with the struct layouts that
 * cgate_api.cs and cg_msg_t.cs read (64-bit), and does their work for real: it reads scheme files
 * (INI text, see README.md), lays out the messages' fields, keeps publisher states, makes, formats,
 * dumps and frees messages. There is no network: a post is written as one line to standard error.
 */
#include <ctype.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CG_OK 0
#define CG_ERR_INTERNAL 0x20000
#define CG_ERR_INVALIDARGUMENT 0x20001
#define CG_ERR_UNSUPPORTED 0x20002
#define CG_ERR_INCORRECTSTATE 0x20005
#define CG_ERR_BUFFERTOOSMALL 0x20007

#define CG_STATE_CLOSED 0
#define CG_STATE_ACTIVE 3
#define CG_MSG_DATA 0x110

typedef struct cg_value_pair { struct cg_value_pair* next; char* key; char* value; } cg_value_pair_t;

typedef struct cg_field_desc {
    struct cg_field_desc* next; uint32_t id; char* name; char* desc; char* type;
    size_t size; size_t offset; void* def_value; size_t num_values; void* values;
    cg_value_pair_t* hints; size_t max_count; void* count_field; void* type_msg;
} cg_field_desc_t;

typedef struct cg_indexfield_desc {
    struct cg_indexfield_desc* next; cg_field_desc_t* field; uint32_t sort_order;
} cg_indexfield_desc_t;

typedef struct cg_index_desc {
    struct cg_index_desc* next; size_t num_fields; cg_indexfield_desc_t* fields;
    char* name; char* desc; cg_value_pair_t* hints;
} cg_index_desc_t;

typedef struct cg_message_desc {
    struct cg_message_desc* next; size_t size; size_t num_fields; cg_field_desc_t* fields;
    uint32_t id; char* name; char* desc; cg_value_pair_t* hints;
    size_t num_indices; cg_index_desc_t* indices; size_t align;
} cg_message_desc_t;

typedef struct cg_scheme_desc {
    uint32_t scheme_type; uint32_t features; size_t num_messages;
    cg_message_desc_t* messages; cg_value_pair_t* hints;
} cg_scheme_desc_t;

/* A data message as cg_msg_data_t in cg_msg_t.cs, then the stand-in's own link to its description. */
typedef struct cg_msg_data {
    uint32_t type; size_t data_size; void* data; int64_t owner_id; size_t msg_index;
    uint32_t msg_id; const char* msg_name; uint64_t user_id; const char* addr;
    cg_message_desc_t* desc;
} cg_msg_data_t;

typedef struct { char* settings; } cg_conn_t;
typedef struct { cg_conn_t* conn; cg_scheme_desc_t* scheme; uint32_t state; } cg_publisher_t;

/* ---- text building ---- */

typedef struct { char* p; size_t len, cap; } sbuf_t;

static void sb_add(sbuf_t* b, const char* fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(NULL, 0, fmt, ap);
    va_end(ap);
    if (b->len + n + 1 > b->cap) {
        b->cap = (b->len + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    va_start(ap, fmt);
    vsnprintf(b->p + b->len, n + 1, fmt, ap);
    va_end(ap);
    b->len += n;
}

/* Copies the text with its zero byte into buf; size becomes that length, also when buf is short. */
static uint32_t sb_deliver(sbuf_t* b, char* buf, size_t* size)
{
    size_t need = b->len + 1;
    uint32_t rc = CG_OK;
    if (buf == NULL || *size < need)
        rc = CG_ERR_BUFFERTOOSMALL;
    else
        memcpy(buf, b->p ? b->p : "", need);
    *size = need;
    free(b->p);
    return rc;
}

static char* dup_range(const char* s, size_t n)
{
    while (n > 0 && isspace((unsigned char)*s)) { s++; n--; }
    while (n > 0 && isspace((unsigned char)s[n - 1])) n--;
    char* r = malloc(n + 1);
    memcpy(r, s, n);
    r[n] = 0;
    return r;
}

/* ---- field types ---- */

/* Size, alignment, precision and scale of a type name; -1 for an unknown one. */
static int type_info(const char* t, size_t* size, size_t* align, int* prec, int* scale)
{
    int n = 0, end = -1;
    *prec = *scale = 0;
    switch (t[0]) {
    case 'i': case 'u':
        if (sscanf(t + 1, "%d%n", &n, &end) != 1 || (n != 1 && n != 2 && n != 4 && n != 8)) return -1;
        *size = n; *align = n > 4 ? 4 : n;
        break;
    case 'f': end = 0; *size = 8; *align = 4; break;
    case 'a': end = 0; *size = 1; *align = 1; break;
    case 't': end = 0; *size = 10; *align = 2; break;
    case 'c': case 'b':
        if (sscanf(t + 1, "%d%n", prec, &end) != 1 || *prec < 1) return -1;
        *size = *prec + (t[0] == 'c'); *align = 1;
        break;
    case 'd': case 's':
        if (sscanf(t + 1, "%d.%d%n", prec, scale, &end) != 2 || *prec < 1 || *prec > 255 || *scale < 0 || *scale > *prec) return -1;
        *size = 2 + (*prec + 2) / 2; *align = 1;
        break;
    default: return -1;
    }
    return t[1 + end] == 0 ? 0 : -1;
}

static void set_nibble(uint8_t* d, int i, int v)
{
    d[i / 2] |= i % 2 ? v : v << 4;
}

/* Packed decimal from text such as "-123.45": scale, precision, digits, sign nibble. */
static int parse_bcd(const char* t, int prec, int scale, uint8_t* out)
{
    char digits[600];
    int k = 0, frac = -1, neg = *t == '-';
    if (*t == '-' || *t == '+') t++;
    for (; *t; t++) {
        if (*t == '.' && frac < 0) frac = 0;
        else if (!isdigit((unsigned char)*t) || k >= 300) return -1;
        else if (frac < scale) {
            if (k > 0 || *t != '0') digits[k++] = *t;
            if (frac >= 0) frac++;
        }
    }
    for (frac = frac < 0 ? 0 : frac; frac < scale; frac++)
        if (k > 0) digits[k++] = '0';
    if (k > prec) return -1;
    int n = (prec + 2) / 2;
    out[0] = scale;
    out[1] = prec;
    memset(out + 2, 0, n);
    set_nibble(out + 2, 2 * n - 1, neg && k > 0 ? 0xD : 0xC);
    for (int j = 0; j < k; j++)
        set_nibble(out + 2, 2 * n - 2 - j, digits[k - 1 - j] - '0');
    return 0;
}

/* Packed decimal as text with exactly `scale` fraction digits. */
static void format_bcd(sbuf_t* b, const uint8_t* d, int scale)
{
    char digits[1100];
    int k = 0, stored = d[0], n = (d[1] + 2) / 2;
    for (int i = 0; i <= scale; i++) digits[k++] = '0';
    for (int i = 0; i < n * 2 - 1; i++)
        digits[k++] = '0' + (i % 2 ? d[2 + i / 2] & 0x0F : d[2 + i / 2] >> 4);
    for (; stored < scale; stored++) digits[k++] = '0';
    k -= stored - scale;
    if (k < scale + 1) k = scale + 1;
    const char* q = digits;
    while (k > scale + 1 && *q == '0') { q++; k--; }
    sb_add(b, "%s%.*s%s%.*s", (d[1 + n] & 0x0F) == 0x0D ? "-" : "", k - scale, q, scale ? "." : "", scale, q + k - scale);
}

/* Field bytes from text in the form format_value prints. */
static int parse_value(const char* type, const char* t, uint8_t* out)
{
    size_t size, align;
    int prec, scale, end = -1;
    char* e;
    if (type_info(type, &size, &align, &prec, &scale)) return -1;
    switch (type[0]) {
    case 'i': case 'u': {
        uint64_t v = type[0] == 'i' ? (uint64_t)strtoll(t, &e, 10) : strtoull(t, &e, 10);
        memcpy(out, &v, size);
        return *t && !*e ? 0 : -1;
    }
    case 'f': {
        double v = strtod(t, &e);
        memcpy(out, &v, 8);
        return *t && !*e ? 0 : -1;
    }
    case 'a': out[0] = t[0]; return strlen(t) == 1 ? 0 : -1;
    case 'c':
        if (strlen(t) > (size_t)prec) return -1;
        strcpy((char*)out, t);
        return 0;
    case 'b':
        if (strlen(t) != (size_t)prec * 2) return -1;
        for (int i = 0; i < prec; i++)
            if (sscanf(t + i * 2, "%2hhx", out + i) != 1) return -1;
        return 0;
    case 'd': case 's': return parse_bcd(t, prec, scale, out);
    case 't': {
        unsigned short y, ms;
        if (sscanf(t, "%hu/%hhu/%hhu %hhu:%hhu:%hhu.%hu%n", &y, out + 2, out + 3, out + 4, out + 5, out + 6, &ms, &end) != 7 || t[end]) return -1;
        memcpy(out, &y, 2);
        memcpy(out + 8, &ms, 2);
        return 0;
    }
    }
    return -1;
}

static int format_value(sbuf_t* b, const char* type, const uint8_t* d)
{
    size_t size, align;
    int prec, scale;
    if (type_info(type, &size, &align, &prec, &scale)) return -1;
    switch (type[0]) {
    case 'i': case 'u': {
        uint64_t v = 0;
        memcpy(&v, d, size);
        if (type[0] == 'i' && size < 8 && (v >> (size * 8 - 1)) & 1) v |= ~0ULL << (size * 8);
        if (type[0] == 'i') sb_add(b, "%lld", (long long)v);
        else sb_add(b, "%llu", (unsigned long long)v);
        break;
    }
    case 'f': {
        double v;
        memcpy(&v, d, 8);
        sb_add(b, "%.15g", v);
        break;
    }
    case 'a': sb_add(b, "%.1s", (const char*)d); break;
    case 'c': sb_add(b, "%.*s", prec, (const char*)d); break;
    case 'b':
        for (int i = 0; i < prec; i++) sb_add(b, "%02x", d[i]);
        break;
    case 'd': case 's': format_bcd(b, d, scale); break;
    case 't': {
        uint16_t y, ms;
        memcpy(&y, d, 2);
        memcpy(&ms, d + 8, 2);
        sb_add(b, "%04u/%02u/%02u %02u:%02u:%02u.%03u", y, d[2], d[3], d[4], d[5], d[6], ms);
        break;
    }
    }
    return 0;
}

/* ---- schemes ---- */

static void add_hint(cg_value_pair_t** list, const char* line, const char* eq)
{
    while (*list) list = &(*list)->next;
    *list = calloc(1, sizeof(cg_value_pair_t));
    (*list)->key = dup_range(line, eq - line);
    (*list)->value = dup_range(eq + 1, strlen(eq + 1));
}

static void free_hints(cg_value_pair_t* h)
{
    while (h) {
        cg_value_pair_t* next = h->next;
        free(h->key); free(h->value); free(h);
        h = next;
    }
}

static void free_message(cg_message_desc_t* m)
{
    for (cg_field_desc_t* f = m->fields, *next; f; f = next) {
        next = f->next;
        free(f->name); free(f->desc); free(f->type); free(f->def_value); free_hints(f->hints); free(f);
    }
    for (cg_index_desc_t* x = m->indices, *next; x; x = next) {
        next = x->next;
        for (cg_indexfield_desc_t* f = x->fields, *fnext; f; f = fnext) { fnext = f->next; free(f); }
        free(x->name); free(x);
    }
    free(m->name); free_hints(m->hints); free(m);
}

uint32_t cg_scheme_destroy(cg_scheme_desc_t* s)
{
    if (s == NULL) return CG_ERR_INVALIDARGUMENT;
    for (cg_message_desc_t* m = s->messages, *next; m; m = next) { next = m->next; free_message(m); }
    free_hints(s->hints);
    free(s);
    return CG_OK;
}

typedef struct { char** line; int n; } lines_t;

/* Index of the first line after "[header]", or -1. */
static int find_section(lines_t* L, const char* header)
{
    for (int i = 0; i < L->n; i++)
        if (L->line[i][0] == '[' && strncmp(L->line[i] + 1, header, strlen(header)) == 0 && strcmp(L->line[i] + 1 + strlen(header), "]") == 0)
            return i + 1;
    return -1;
}

static int is_key(const char* line, const char* key)
{
    size_t n = strlen(key);
    return strncmp(line, key, n) == 0 && line[n] == '=';
}

/* field=name,type[,description[,default]] */
static int add_field(cg_message_desc_t* m, const char* v)
{
    char* part[4] = { NULL, NULL, NULL, NULL };
    for (int i = 0; i < 4; i++) {
        const char* comma = i < 3 ? strchr(v, ',') : NULL;
        size_t n = comma ? (size_t)(comma - v) : strlen(v);
        part[i] = dup_range(v, n);
        if (!comma) break;
        v = comma + 1;
    }
    cg_field_desc_t* f = calloc(1, sizeof(cg_field_desc_t)), **tail = &m->fields;
    while (*tail) tail = &(*tail)->next;
    *tail = f;
    f->id = ++m->num_fields;
    f->name = part[0];
    f->type = part[1] ? part[1] : strdup("");
    f->desc = part[2] && *part[2] ? part[2] : NULL;
    if (f->desc != part[2]) free(part[2]);
    size_t align;
    int prec, scale;
    if (type_info(f->type, &f->size, &align, &prec, &scale)) { free(part[3]); return -1; }
    f->offset = (m->size + align - 1) / align * align;
    m->size = f->offset + f->size;
    if (align > m->align) m->align = align;
    if (part[3]) {
        size_t n = strlen(part[3]);
        if (n >= 2 && part[3][0] == '"' && part[3][n - 1] == '"') { memmove(part[3], part[3] + 1, n - 2); part[3][n - 2] = 0; }
        f->def_value = calloc(1, f->size);
        int rc = parse_value(f->type, part[3], f->def_value);
        free(part[3]);
        if (rc) return -1;
    }
    return 0;
}

/* index=IDX_NAME,field[,field...]; a field written "name desc" sorts descending */
static int add_index(cg_message_desc_t* m, const char* v)
{
    cg_index_desc_t* x = calloc(1, sizeof(cg_index_desc_t)), **tail = &m->indices;
    while (*tail) tail = &(*tail)->next;
    *tail = x;
    m->num_indices++;
    const char* comma = strchr(v, ',');
    x->name = dup_range(v, comma ? (size_t)(comma - v) : strlen(v));
    cg_indexfield_desc_t** ftail = &x->fields;
    while (comma) {
        v = comma + 1;
        comma = strchr(v, ',');
        char* name = dup_range(v, comma ? (size_t)(comma - v) : strlen(v));
        char* space = strchr(name, ' ');
        uint32_t order = 0;
        if (space) {
            *space = 0;
            order = strcmp(space + 1 + strspn(space + 1, " "), "desc") == 0;
        }
        cg_field_desc_t* f = m->fields;
        while (f && strcmp(f->name, name) != 0) f = f->next;
        free(name);
        if (!f) return -1;
        *ftail = calloc(1, sizeof(cg_indexfield_desc_t));
        (*ftail)->field = f;
        (*ftail)->sort_order = order;
        ftail = &(*ftail)->next;
        x->num_fields++;
    }
    return x->num_fields ? 0 : -1;
}

/* [table:SCHEME:MSG] */
static int load_message(lines_t* L, const char* scheme, cg_message_desc_t* m)
{
    char header[512];
    snprintf(header, sizeof header, "table:%s:%s", scheme, m->name);
    int start = find_section(L, header);
    if (start < 0) return -1;
    for (int pass = 0; pass < 2; pass++)
        for (int i = start; i < L->n && L->line[i][0] != '['; i++) {
            const char* line = L->line[i], *eq = strchr(line, '=');
            if (!eq) return -1;
            if (is_key(line, "index")) {
                if (pass == 1 && add_index(m, eq + 1)) return -1;
            }
            else if (pass == 1) continue;
            else if (is_key(line, "field")) {
                if (add_field(m, eq + 1)) return -1;
            }
            else if (is_key(line, "msgid")) m->id = (uint32_t)strtoul(eq + 1, NULL, 10);
            else add_hint(&m->hints, line, eq);
        }
    if (m->align == 0) m->align = 1;
    m->size = (m->size + m->align - 1) / m->align * m->align;
    return 0;
}

static uint32_t load_scheme(lines_t* L, const char* name, cg_scheme_desc_t* s)
{
    char header[512];
    snprintf(header, sizeof header, "dbscheme:%s", name);
    int start = find_section(L, header);
    if (start < 0) return CG_ERR_INVALIDARGUMENT;
    cg_message_desc_t** tail = &s->messages;
    for (int i = start; i < L->n && L->line[i][0] != '['; i++) {
        const char* line = L->line[i], *eq = strchr(line, '=');
        if (!eq) return CG_ERR_INVALIDARGUMENT;
        if (!is_key(line, "table")) { add_hint(&s->hints, line, eq); continue; }
        *tail = calloc(1, sizeof(cg_message_desc_t));
        (*tail)->name = dup_range(eq + 1, strlen(eq + 1));
        s->num_messages++;
        if (load_message(L, name, *tail)) return CG_ERR_INVALIDARGUMENT;
        tail = &(*tail)->next;
    }
    return CG_OK;
}

/* url: |FILE|path|name */
uint32_t cg_scheme_new(const char* url, cg_scheme_desc_t** desc)
{
    if (url == NULL || desc == NULL) return CG_ERR_INVALIDARGUMENT;
    if (strncmp(url, "|FILE|", 6) != 0) return CG_ERR_UNSUPPORTED;
    const char* bar = strchr(url + 6, '|');
    if (bar == NULL) return CG_ERR_INVALIDARGUMENT;
    char* path = dup_range(url + 6, bar - url - 6);
    FILE* file = fopen(path, "rb");
    free(path);
    if (file == NULL) return CG_ERR_INVALIDARGUMENT;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    fseek(file, 0, SEEK_SET);
    char* text = calloc(1, size + 1);
    size_t got = fread(text, 1, size, file);
    fclose(file);
    text[got] = 0;

    lines_t L = { calloc(got / 2 + 2, sizeof(char*)), 0 };
    for (char* p = text; p; ) {
        char* nl = strchr(p, '\n');
        if (nl) *nl = 0;
        while (isspace((unsigned char)*p)) p++;
        size_t n = strlen(p);
        while (n > 0 && isspace((unsigned char)p[n - 1])) p[--n] = 0;
        if (*p && *p != ';') L.line[L.n++] = p;
        p = nl ? nl + 1 : NULL;
    }
    cg_scheme_desc_t* s = calloc(1, sizeof(cg_scheme_desc_t));
    uint32_t rc = load_scheme(&L, bar + 1, s);
    free(L.line);
    free(text);
    if (rc != CG_OK) { cg_scheme_destroy(s); return rc; }
    *desc = s;
    return CG_OK;
}

/* ---- connections, publishers, messages ---- */

uint32_t cg_conn_new(const char* settings, cg_conn_t** conn)
{
    if (settings == NULL || *settings == 0 || conn == NULL) return CG_ERR_INVALIDARGUMENT;
    *conn = calloc(1, sizeof(cg_conn_t));
    (*conn)->settings = strdup(settings);
    return CG_OK;
}

uint32_t cg_pub_new(cg_conn_t* conn, const char* settings, cg_publisher_t** pub)
{
    if (conn == NULL || pub == NULL) return CG_ERR_INVALIDARGUMENT;
    cg_scheme_desc_t* scheme = NULL;
    for (const char* p = settings; p && (p = strstr(p, "scheme=")); p++)
        if (p == settings || p[-1] == ';') {
            char* url = dup_range(p + 7, strcspn(p + 7, ";"));
            uint32_t rc = cg_scheme_new(url, &scheme);
            free(url);
            if (rc != CG_OK) return rc;
            break;
        }
    *pub = calloc(1, sizeof(cg_publisher_t));
    (*pub)->conn = conn;
    (*pub)->scheme = scheme;
    return CG_OK;
}

uint32_t cg_pub_destroy(cg_publisher_t* pub)
{
    if (pub == NULL) return CG_ERR_INVALIDARGUMENT;
    if (pub->scheme) cg_scheme_destroy(pub->scheme);
    free(pub);
    return CG_OK;
}

static uint32_t change_state(cg_publisher_t* pub, uint32_t from, uint32_t to)
{
    if (pub == NULL) return CG_ERR_INVALIDARGUMENT;
    if (pub->state != from) return CG_ERR_INCORRECTSTATE;
    pub->state = to;
    return CG_OK;
}

uint32_t cg_pub_open(cg_publisher_t* pub, const char* settings)
{
    return change_state(pub, CG_STATE_CLOSED, CG_STATE_ACTIVE);
}

uint32_t cg_pub_close(cg_publisher_t* pub)
{
    return change_state(pub, CG_STATE_ACTIVE, CG_STATE_CLOSED);
}

uint32_t cg_pub_getstate(cg_publisher_t* pub, uint32_t* state)
{
    if (pub == NULL || state == NULL) return CG_ERR_INVALIDARGUMENT;
    *state = pub->state;
    return CG_OK;
}

uint32_t cg_pub_getscheme(cg_publisher_t* pub, cg_scheme_desc_t** scheme)
{
    if (pub == NULL || scheme == NULL) return CG_ERR_INVALIDARGUMENT;
    *scheme = pub->scheme;
    return CG_OK;
}

/* key 0: message index (int32), 1: message id (int32), 2: message name */
uint32_t cg_pub_msgnew(cg_publisher_t* pub, uint32_t key, const void* id, cg_msg_data_t** msg)
{
    if (pub == NULL || id == NULL || msg == NULL || key > 2) return CG_ERR_INVALIDARGUMENT;
    if (pub->state != CG_STATE_ACTIVE || pub->scheme == NULL) return CG_ERR_INCORRECTSTATE;
    cg_message_desc_t* m = pub->scheme->messages;
    int64_t index = 0;
    for (; m; m = m->next, index++)
        if (key == 0 ? index == *(const int32_t*)id : key == 1 ? m->id == (uint32_t)*(const int32_t*)id : strcmp(m->name, id) == 0)
            break;
    if (m == NULL) return CG_ERR_INVALIDARGUMENT;

    cg_msg_data_t* d = calloc(1, sizeof(cg_msg_data_t));
    d->type = CG_MSG_DATA;
    d->data_size = m->size;
    d->data = calloc(1, m->size + 1);
    d->msg_index = index;
    d->msg_id = m->id;
    d->msg_name = m->name;
    d->desc = m;
    for (cg_field_desc_t* f = m->fields; f; f = f->next)
        if (f->def_value) memcpy((uint8_t*)d->data + f->offset, f->def_value, f->size);
    *msg = d;
    return CG_OK;
}

uint32_t cg_pub_msgfree(cg_publisher_t* pub, cg_msg_data_t* msg)
{
    if (pub == NULL || msg == NULL) return CG_ERR_INVALIDARGUMENT;
    free(msg->data);
    free(msg);
    return CG_OK;
}

static uint32_t dump(sbuf_t* b, const cg_msg_data_t* msg)
{
    if (msg == NULL || msg->type != CG_MSG_DATA) return CG_ERR_INVALIDARGUMENT;
    sb_add(b, "%s id=%u user_id=%llu", msg->desc->name, msg->msg_id, (unsigned long long)msg->user_id);
    for (cg_field_desc_t* f = msg->desc->fields; f; f = f->next) {
        sb_add(b, " %s=", f->name);
        format_value(b, f->type, (const uint8_t*)msg->data + f->offset);
    }
    return CG_OK;
}

uint32_t cg_msg_dump(const cg_msg_data_t* msg, const cg_scheme_desc_t* scheme, char* buf, size_t* size)
{
    sbuf_t b = { 0 };
    if (size == NULL || dump(&b, msg) != CG_OK) { free(b.p); return CG_ERR_INVALIDARGUMENT; }
    return sb_deliver(&b, buf, size);
}

uint32_t cg_pub_post(cg_publisher_t* pub, const cg_msg_data_t* msg, uint32_t flags)
{
    if (pub == NULL || msg == NULL) return CG_ERR_INVALIDARGUMENT;
    if (pub->state != CG_STATE_ACTIVE) return CG_ERR_INCORRECTSTATE;
    sbuf_t b = { 0 };
    uint32_t rc = dump(&b, msg);
    if (rc == CG_OK) fprintf(stderr, "cg_pub_post flags=0x%x %s\n", flags, b.p);
    free(b.p);
    return rc;
}

uint32_t cg_getstr(const char* type, const void* data, char* buf, size_t* size)
{
    sbuf_t b = { 0 };
    if (type == NULL || data == NULL || size == NULL || format_value(&b, type, data)) { free(b.p); return CG_ERR_INVALIDARGUMENT; }
    return sb_deliver(&b, buf, size);
}

uint32_t cg_log_debugstr(const char* str)
{
    fprintf(stderr, "%s\n", str ? str : "");
    return CG_OK;
}

const char* cg_err_getstr(uint32_t code)
{
    switch (code) {
    case CG_OK: return "Ok";
    case CG_ERR_INTERNAL: return "Internal error";
    case CG_ERR_INVALIDARGUMENT: return "Invalid argument";
    case CG_ERR_UNSUPPORTED: return "Unsupported";
    case 0x20003: return "Timeout";
    case 0x20004: return "More data";
    case CG_ERR_INCORRECTSTATE: return "Incorrect state";
    case 0x20006: return "Duplicated";
    case CG_ERR_BUFFERTOOSMALL: return "Buffer too small";
    case 0x20008: return "Overflow";
    case 0x20009: return "Underflow";
    case 0x2000A: return "End of file";
    default: return "Unknown error";
    }
}
