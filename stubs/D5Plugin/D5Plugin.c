/* Stand-in for the renderer link D5Plugin (imported by BIM/src/CyteTra/D5Plugin.cs as "D5Plugin.dll",
 * CharSet.Unicode). Built by BIM/CyteTra.csproj with the machine's cc into libD5Plugin.so.
 * A session (the void* handle) keeps its nodes, materials, scenes, the last camera and the last lights it
 * was given; no renderer runs and nothing leaves the machine.
 *
 * Marshalling: strings and the output buffers arrive as UTF-16 (uint16_t), bool as a 4-byte BOOL (int),
 * enums as int, float[] as float*.
 *
 * Codes:
 *   StartLinkD5Render      0 = success (the stand-in renderer is always there)
 *   GetD5RenderStatus      0 = ready; writes userCancel = 0
 *   D5ProcessedSyncConnect 0 = success (session connected), 1 = failed (null session)
 *   HasConnected           1 = connected (after D5ProcessedSyncConnect), 0 = not (before, or after DisConnect)
 *   SetD5RenderPath        1 = the folder exists, 0 = it does not
 *   D5GetRenderVersion     writes "2.9.0", the stand-in's version
 *   D5GetCid               writes 32 lowercase hex digits, two FNV-1a hashes of the machine's host name
 *   D5SendProcessed        counts a send when connected, else does nothing
 *
 * Saved files (UTF-8 text, one record a line, fields separated by tabs; tab, newline, CR and backslash inside
 * a field are written as \t \n \r \\; floats as %g):
 *   D5SaveProcessedToFile:
 *     modelFile <path> / genMatInstances <0|1> / sends <n>
 *     node <id> <nodePath> <triangles added> <material ids joined by ;> <16 transform floats, space-separated>
 *     camera <fov> <10 floats>                      (the last SendCameraTransformFov, if any)
 *     scenes <modelFile> <count>                    (the last SendScenes, if any), then for each scene sent:
 *     scene <id> <name> <fov> <10 camera floats>
 *     lights <modelFile> <xml>                      (the last SendLightsDataXml, if any)
 *   D5SaveMaterialToFile:
 *     materialVersion <n>
 *     material <id> <type>, then its properties: string|float|int <id> <name> <value>, and xml <id> <xml>
 *     (from AddMaterial). A removed property is gone from the list. */
#define _GNU_SOURCE
#include <locale.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t u16;

typedef struct { char *name; char kind; char *value; } Prop;
typedef struct { char *id; int type; char *xml; Prop *props; int nprops, capprops; } Material;
typedef struct { char *id, *path; float transform[16]; int triangles; char **mats; int nmats, capmats; } Node;
typedef struct { char *id, *name; float camera[10], fov; } Scene;
typedef struct {
    int materialVersion, genMatInstances, connected, sends, hasCamera, current;
    char *modelFile, *scenesFile, *lightsFile, *lightsXml;
    float camera[10], cameraFov;
    Node *nodes; int nnodes, capnodes;
    Material *materials; int nmaterials, capmaterials;
    Scene *scenes; int nscenes, capscenes;
    Scene *sent; int nsent;
} Session;

#define GROW(arr, n, cap) do { if ((n) == (cap)) { (cap) = (cap) ? (cap) * 2 : 8; (arr) = realloc((arr), (size_t)(cap) * sizeof *(arr)); } } while (0)

static char *utf8(const u16 *s)
{
    if (!s) return strdup("");
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *p++ = (char)(0xE0 | c >> 12); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xF0 | c >> 18); *p++ = (char)(0x80 | (c >> 12 & 0x3F)); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

static void set(char **field, const u16 *s) { free(*field); *field = utf8(s); }

static void writeAscii(u16 *buf, int len, const char *s)
{
    if (!buf || len <= 0) return;
    int i = 0;
    for (; s[i] && i < len - 1; i++) buf[i] = (u16)s[i];
    buf[i] = 0;
}

/* ---- sessions ---- */

void *CreateSession(void)
{
    Session *s = calloc(1, sizeof(Session));
    s->current = -1;
    return s;
}

static void freeNode(Node *n)
{
    free(n->id); free(n->path);
    for (int i = 0; i < n->nmats; i++) free(n->mats[i]);
    free(n->mats);
}

static void freeScenes(Scene *sc, int n)
{
    for (int i = 0; i < n; i++) { free(sc[i].id); free(sc[i].name); }
    free(sc);
}

void DestroySession(void *model)
{
    Session *s = model;
    if (!s) return;
    for (int i = 0; i < s->nnodes; i++) freeNode(&s->nodes[i]);
    for (int i = 0; i < s->nmaterials; i++) {
        Material *m = &s->materials[i];
        for (int j = 0; j < m->nprops; j++) { free(m->props[j].name); free(m->props[j].value); }
        free(m->id); free(m->xml); free(m->props);
    }
    freeScenes(s->scenes, s->nscenes);
    freeScenes(s->sent, s->nsent);
    free(s->nodes); free(s->materials);
    free(s->modelFile);
    free(s->scenesFile); free(s->lightsFile); free(s->lightsXml);
    free(s);
}

void D5SetMaterialVersion(void *model, int version) { if (model) ((Session *)model)->materialVersion = version; }
void SetGenMatInstances(void *model, int gen) { if (model) ((Session *)model)->genMatInstances = gen != 0; }
void SetModelFilePath(void *model, const u16 *name) { if (model) set(&((Session *)model)->modelFile, name); }

/* ---- connection ---- */

int StartLinkD5Render(const u16 *name) { (void)name; return 0; }

int GetD5RenderStatus(int *userCancel) { if (userCancel) *userCancel = 0; return 0; }

int D5ProcessedSyncConnect(void *model)
{
    if (!model) return 1;
    ((Session *)model)->connected = 1;
    return 0;
}

int HasConnected(void *model) { return model && ((Session *)model)->connected; }
void DisConnect(void *model) { if (model) ((Session *)model)->connected = 0; }
void D5SendProcessed(void *model) { Session *s = model; if (s && s->connected) s->sends++; }

int SetD5RenderPath(const u16 *name)
{
    char *path = utf8(name);
    struct stat st;
    int ok = name && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
    free(path);
    return ok;
}

void D5GetRenderVersion(u16 *version, int bufferLength) { writeAscii(version, bufferLength, "2.9.0"); }

void D5GetCid(u16 *cid, int bufferLength)
{
    char host[256] = "", hex[33];
    gethostname(host, sizeof host - 1);
    uint64_t a = 0xcbf29ce484222325ULL, b = 0x84222325cbf29ce4ULL;
    for (const char *p = host; *p; p++) { a = (a ^ (unsigned char)*p) * 0x100000001b3ULL; b = (b ^ (unsigned char)*p) * 0x100000001b3ULL; }
    snprintf(hex, sizeof hex, "%016llx%016llx", (unsigned long long)a, (unsigned long long)b);
    writeAscii(cid, bufferLength, hex);
}

/* ---- nodes ---- */

static int findNode(Session *s, const char *id)
{
    for (int i = 0; i < s->nnodes; i++) if (!strcmp(s->nodes[i].id, id)) return i;
    return -1;
}

void D5BeginNodeHint(void *model, const u16 *elementId, const float *transform, int triangleCount, const u16 *nodePath)
{
    Session *s = model;
    if (!s) return;
    (void)triangleCount; /* a hint only; the node counts the triangles it is given */
    char *id = utf8(elementId);
    int i = findNode(s, id);
    if (i >= 0) freeNode(&s->nodes[i]);
    else { GROW(s->nodes, s->nnodes, s->capnodes); i = s->nnodes++; }
    Node *n = &s->nodes[i];
    memset(n, 0, sizeof *n);
    n->id = id;
    n->path = utf8(nodePath);
    for (int k = 0; k < 16; k++) n->transform[k] = transform ? transform[k] : (k % 5 == 0);
    s->current = i;
}

void MaxAddTriangles(void *model, const u16 *material_ID, int posDataSize, const float *posData, const float *normalData, const float *uvData, int coordOrder)
{
    Session *s = model;
    (void)posData; (void)normalData; (void)uvData; (void)coordOrder;
    if (!s || s->current < 0) return;
    Node *n = &s->nodes[s->current];
    n->triangles += posDataSize;
    char *mat = utf8(material_ID);
    for (int i = 0; i < n->nmats; i++) if (!strcmp(n->mats[i], mat)) { free(mat); return; }
    GROW(n->mats, n->nmats, n->capmats);
    n->mats[n->nmats++] = mat;
}

void D5EndNode(void *model) { if (model) ((Session *)model)->current = -1; }

void MaxDeleteNode(void *model, const u16 *elementId)
{
    Session *s = model;
    if (!s) return;
    char *id = utf8(elementId);
    int i = findNode(s, id);
    free(id);
    if (i < 0) return;
    freeNode(&s->nodes[i]);
    memmove(&s->nodes[i], &s->nodes[i + 1], (size_t)(s->nnodes - i - 1) * sizeof(Node));
    s->nnodes--;
    if (s->current == i) s->current = -1;
    else if (s->current > i) s->current--;
}

/* ---- materials ---- */

static Material *material(Session *s, const u16 *materialId)
{
    char *id = utf8(materialId);
    for (int i = 0; i < s->nmaterials; i++)
        if (!strcmp(s->materials[i].id, id)) { free(id); return &s->materials[i]; }
    GROW(s->materials, s->nmaterials, s->capmaterials);
    Material *m = &s->materials[s->nmaterials++];
    memset(m, 0, sizeof *m);
    m->id = id;
    return m;
}

static void removeProp(Material *m, const char *name)
{
    for (int i = 0; i < m->nprops; i++)
        if (!strcmp(m->props[i].name, name)) {
            free(m->props[i].name); free(m->props[i].value);
            memmove(&m->props[i], &m->props[i + 1], (size_t)(m->nprops - i - 1) * sizeof(Prop));
            m->nprops--;
            return;
        }
}

static void setProp(void *model, const u16 *materialId, const u16 *propertyName, char kind, char *value)
{
    if (!model) { free(value); return; }
    Material *m = material(model, materialId);
    char *name = utf8(propertyName);
    removeProp(m, name);
    GROW(m->props, m->nprops, m->capprops);
    m->props[m->nprops++] = (Prop){ name, kind, value };
}

static char *floatText(float v)
{
    char buf[64];
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0), old = uselocale(c);
    snprintf(buf, sizeof buf, "%g", v);
    uselocale(old);
    freelocale(c);
    return strdup(buf);
}

void D5AddMaterial(void *model, const u16 *material_ID) { if (model) material(model, material_ID); }

void AddMaterial(void *model, const u16 *materialName, const u16 *xmlSection)
{
    if (model) set(&material(model, materialName)->xml, xmlSection);
}

void D5SetMaterialType(void *model, const u16 *material_ID, int type) { if (model) material(model, material_ID)->type = type; }

void D5SetMaterialStringProperty(void *model, const u16 *material_ID, const u16 *propertyName, const u16 *stringValue)
{
    setProp(model, material_ID, propertyName, 's', utf8(stringValue));
}

void D5SetMaterialFloatProperty(void *model, const u16 *material_ID, const u16 *propertyName, float floatValue)
{
    setProp(model, material_ID, propertyName, 'f', floatText(floatValue));
}

void D5SetMaterialIntProperty(void *model, const u16 *material_ID, const u16 *propertyName, int integerValue)
{
    char buf[16];
    snprintf(buf, sizeof buf, "%d", integerValue);
    setProp(model, material_ID, propertyName, 'i', strdup(buf));
}

void D5RemoveMaterialProperty(void *model, const u16 *material_ID, const u16 *propertyName)
{
    if (!model) return;
    char *name = utf8(propertyName);
    removeProp(material(model, material_ID), name);
    free(name);
}

/* ---- camera, scenes, lights ---- */

void SendCameraTransformFov(void *model, const float *cameraTransform, float fov)
{
    Session *s = model;
    if (!s || !cameraTransform) return;
    memcpy(s->camera, cameraTransform, sizeof s->camera);
    s->cameraFov = fov;
    s->hasCamera = 1;
}

void AddScene(void *model, const u16 *sceneId, const u16 *sceneName, const float *cameraTransform, float fov)
{
    Session *s = model;
    if (!s) return;
    char *id = utf8(sceneId);
    int i = 0;
    while (i < s->nscenes && strcmp(s->scenes[i].id, id)) i++;
    if (i < s->nscenes) { free(s->scenes[i].id); free(s->scenes[i].name); }
    else { GROW(s->scenes, s->nscenes, s->capscenes); s->nscenes++; }
    Scene *sc = &s->scenes[i];
    sc->id = id;
    sc->name = utf8(sceneName);
    for (int k = 0; k < 10; k++) sc->camera[k] = cameraTransform ? cameraTransform[k] : 0;
    sc->fov = fov;
}

/* The scenes added since the last send become the sent list. */
void SendScenes(void *model, const u16 *modelFileName)
{
    Session *s = model;
    if (!s) return;
    set(&s->scenesFile, modelFileName);
    freeScenes(s->sent, s->nsent);
    s->sent = s->scenes; s->nsent = s->nscenes;
    s->scenes = NULL; s->nscenes = s->capscenes = 0;
}

void SendLightsDataXml(void *model, const u16 *modelFileName, const u16 *xml)
{
    Session *s = model;
    if (!s) return;
    set(&s->lightsFile, modelFileName);
    set(&s->lightsXml, xml);
}

/* ---- saving ---- */

static void esc(FILE *f, const char *v)
{
    for (const char *p = v ? v : ""; *p; p++)
        switch (*p) {
        case '\t': fputs("\\t", f); break;
        case '\n': fputs("\\n", f); break;
        case '\r': fputs("\\r", f); break;
        case '\\': fputs("\\\\", f); break;
        default: fputc(*p, f);
        }
}

static void field(FILE *f, const char *v) { fputc('\t', f); esc(f, v); }

static void floats(FILE *f, const float *v, int n)
{
    fputc('\t', f);
    for (int i = 0; i < n; i++) fprintf(f, i ? " %g" : "%g", v[i]);
}

static FILE *openOut(const u16 *fileName, locale_t *c, locale_t *old)
{
    char *path = utf8(fileName);
    FILE *f = fopen(path, "w");
    free(path);
    if (f) { *c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0); *old = uselocale(*c); }
    return f;
}

static void closeOut(FILE *f, locale_t c, locale_t old) { uselocale(old); freelocale(c); fclose(f); }

void D5SaveProcessedToFile(void *model, const u16 *fileName)
{
    Session *s = model;
    locale_t c, old;
    FILE *f;
    if (!s || !(f = openOut(fileName, &c, &old))) return;
    fputs("modelFile", f); field(f, s->modelFile); fputc('\n', f);
    fprintf(f, "genMatInstances\t%d\nsends\t%d\n", s->genMatInstances, s->sends);
    for (int i = 0; i < s->nnodes; i++) {
        Node *n = &s->nodes[i];
        fputs("node", f); field(f, n->id); field(f, n->path);
        fprintf(f, "\t%d\t", n->triangles);
        for (int k = 0; k < n->nmats; k++) { if (k) fputc(';', f); esc(f, n->mats[k]); }
        floats(f, n->transform, 16);
        fputc('\n', f);
    }
    if (s->hasCamera) { fprintf(f, "camera\t%g", s->cameraFov); floats(f, s->camera, 10); fputc('\n', f); }
    if (s->scenesFile) {
        fputs("scenes", f); field(f, s->scenesFile); fprintf(f, "\t%d\n", s->nsent);
        for (int i = 0; i < s->nsent; i++) {
            fputs("scene", f); field(f, s->sent[i].id); field(f, s->sent[i].name);
            fprintf(f, "\t%g", s->sent[i].fov); floats(f, s->sent[i].camera, 10); fputc('\n', f);
        }
    }
    if (s->lightsXml) { fputs("lights", f); field(f, s->lightsFile); field(f, s->lightsXml); fputc('\n', f); }
    closeOut(f, c, old);
}

void D5SaveMaterialToFile(void *model, const u16 *fileName)
{
    Session *s = model;
    locale_t c, old;
    FILE *f;
    static const char *kinds[] = { ['s'] = "string", ['f'] = "float", ['i'] = "int" };
    if (!s || !(f = openOut(fileName, &c, &old))) return;
    fprintf(f, "materialVersion\t%d\n", s->materialVersion);
    for (int i = 0; i < s->nmaterials; i++) {
        Material *m = &s->materials[i];
        fputs("material", f); field(f, m->id); fprintf(f, "\t%d\n", m->type);
        for (int j = 0; j < m->nprops; j++) {
            fputs(kinds[(int)m->props[j].kind], f); field(f, m->id); field(f, m->props[j].name); field(f, m->props[j].value);
            fputc('\n', f);
        }
        if (m->xml) { fputs("xml", f); field(f, m->id); field(f, m->xml); fputc('\n', f); }
    }
    closeOut(f, c, old);
}
