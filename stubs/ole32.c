/*
 * Stand-in for the Windows shell's ShellLink object (CLSID 00021401-0000-0000-C000-000000000046),
 * which Windows serves through ole32.dll's CoCreateInstance. Built as libole32.so, where Mono
 * finds it for ole32.dll when its folder is on LD_LIBRARY_PATH. The object answers IUnknown,
 * IShellLinkW and IPersistFile; Save writes the target, working folder, icon and description as
 * plain text lines (UTF-8) and Load reads them back. Members that nothing calls return S_OK.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define E_POINTER ((HRESULT)0x80004003)
#define DOSYA_YOK ((HRESULT)0x80070002)
#define SINIF_YOK ((HRESULT)0x80040154)
#define UZUNLUK 1024

static const GUID CLSID_ShellLink = { 0x00021401, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IUnknown = { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IShellLinkW = { 0x000214F9, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPersistFile = { 0x0000010B, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

/* Both interface pointers point into one object; the IPersistFile one sits one slot further. */
typedef struct
{
    void **baglanti;
    void **dosya;
    long sayac;
    WCHAR hedef[UZUNLUK], klasor[UZUNLUK], simge[UZUNLUK], aciklama[UZUNLUK];
    int simgeSira;
} Kisayol;

#define NESNE(p) ((Kisayol *)((void ***)(p) - 1))

static int Esit(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

static void Kopyala(WCHAR *hedef, const WCHAR *kaynak, int sinir)
{
    int i = 0;
    if (kaynak) for (; i < sinir - 1 && kaynak[i]; i++) hedef[i] = kaynak[i];
    hedef[i] = 0;
}

/* UTF-16 to UTF-8, surrogate pairs included. */
static void Utf8Yaz(char *cikti, const WCHAR *s, size_t sinir)
{
    size_t n = 0;
    for (; s && *s && n + 5 < sinir; s++)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00); s++; }
        if (c < 0x80) cikti[n++] = (char)c;
        else if (c < 0x800) { cikti[n++] = 0xC0 | (c >> 6); cikti[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { cikti[n++] = 0xE0 | (c >> 12); cikti[n++] = 0x80 | ((c >> 6) & 0x3F); cikti[n++] = 0x80 | (c & 0x3F); }
        else { cikti[n++] = 0xF0 | (c >> 18); cikti[n++] = 0x80 | ((c >> 12) & 0x3F); cikti[n++] = 0x80 | ((c >> 6) & 0x3F); cikti[n++] = 0x80 | (c & 0x3F); }
    }
    cikti[n] = 0;
}

/* UTF-8 to UTF-16; the line's end is dropped. */
static void Utf16Oku(WCHAR *cikti, const char *s)
{
    const unsigned char *u = (const unsigned char *)s;
    int n = 0;
    while (*u && *u != '\n' && *u != '\r' && n < UZUNLUK - 2)
    {
        uint32_t c = *u++;
        int ek = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (ek) c &= 0x3F >> ek;
        for (; ek > 0 && (*u & 0xC0) == 0x80; ek--) c = (c << 6) | (*u++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; cikti[n++] = 0xD800 + (c >> 10); c = 0xDC00 + (c & 0x3FF); }
        cikti[n++] = (WCHAR)c;
    }
    cikti[n] = 0;
}

static HRESULT QueryInterface(void *self, const GUID *iid, void **nesne);
static uint32_t AddRef(void *self);
static uint32_t Release(void *self);

static HRESULT Bos(void) { return S_OK; }

static HRESULT GetPath(void *self, WCHAR *dosya, int uzunluk, void *veri, int bayrak)
{
    if (!dosya || uzunluk <= 0) return E_POINTER;
    Kopyala(dosya, ((Kisayol *)self)->hedef, uzunluk);
    return S_OK;
}

static HRESULT SetDescription(void *self, const WCHAR *ad) { Kopyala(((Kisayol *)self)->aciklama, ad, UZUNLUK); return S_OK; }
static HRESULT SetWorkingDirectory(void *self, const WCHAR *k) { Kopyala(((Kisayol *)self)->klasor, k, UZUNLUK); return S_OK; }
static HRESULT SetPath(void *self, const WCHAR *d) { Kopyala(((Kisayol *)self)->hedef, d, UZUNLUK); return S_OK; }

static HRESULT SetIconLocation(void *self, const WCHAR *yol, int sira)
{
    Kopyala(((Kisayol *)self)->simge, yol, UZUNLUK);
    ((Kisayol *)self)->simgeSira = sira;
    return S_OK;
}

/* IShellLinkW, in the slot order of src/IShellLinkW.cs. */
static void *BaglantiTablosu[] =
{
    QueryInterface, AddRef, Release,
    GetPath, Bos, Bos, Bos, SetDescription, Bos, SetWorkingDirectory, Bos, Bos,
    Bos, Bos, Bos, Bos, Bos, SetIconLocation, Bos, Bos, SetPath
};

static HRESULT DosyaQueryInterface(void *self, const GUID *iid, void **nesne) { return QueryInterface(NESNE(self), iid, nesne); }
static uint32_t DosyaAddRef(void *self) { return AddRef(NESNE(self)); }
static uint32_t DosyaRelease(void *self) { return Release(NESNE(self)); }

static HRESULT Load(void *self, const WCHAR *ad, int kip)
{
    Kisayol *k = NESNE(self);
    char yol[4 * UZUNLUK], satir[4 * UZUNLUK];
    WCHAR *alanlar[] = { k->hedef, k->klasor, k->simge, k->aciklama };
    Utf8Yaz(yol, ad, sizeof yol);
    FILE *f = fopen(yol, "r");
    if (!f) return DOSYA_YOK;
    for (int i = 0; i < 4; i++) alanlar[i][0] = 0;
    k->simgeSira = 0;
    for (int i = 0; i < 5 && fgets(satir, sizeof satir, f); i++)
        if (i < 4) Utf16Oku(alanlar[i], satir); else k->simgeSira = atoi(satir);
    fclose(f);
    return S_OK;
}

static HRESULT Save(void *self, const WCHAR *ad, int hatirla)
{
    Kisayol *k = NESNE(self);
    char yol[4 * UZUNLUK], satir[4 * UZUNLUK];
    const WCHAR *alanlar[] = { k->hedef, k->klasor, k->simge, k->aciklama };
    Utf8Yaz(yol, ad, sizeof yol);
    FILE *f = fopen(yol, "w");
    if (!f) return E_FAIL;
    for (int i = 0; i < 4; i++) { Utf8Yaz(satir, alanlar[i], sizeof satir); fprintf(f, "%s\n", satir); }
    fprintf(f, "%d\n", k->simgeSira);
    return fclose(f) == 0 ? S_OK : E_FAIL;
}

/* IPersistFile: GetClassID, IsDirty, Load, Save, SaveCompleted, GetCurFile. */
static void *DosyaTablosu[] = { DosyaQueryInterface, DosyaAddRef, DosyaRelease, Bos, Bos, Load, Save, Bos, Bos };

static HRESULT QueryInterface(void *self, const GUID *iid, void **nesne)
{
    Kisayol *k = self;
    if (!nesne) return E_POINTER;
    if (Esit(iid, &IID_IUnknown) || Esit(iid, &IID_IShellLinkW)) *nesne = &k->baglanti;
    else if (Esit(iid, &IID_IPersistFile)) *nesne = &k->dosya;
    else { *nesne = NULL; return E_NOINTERFACE; }
    AddRef(k);
    return S_OK;
}

static uint32_t AddRef(void *self) { return (uint32_t)__sync_add_and_fetch(&((Kisayol *)self)->sayac, 1); }

static uint32_t Release(void *self)
{
    long kalan = __sync_sub_and_fetch(&((Kisayol *)self)->sayac, 1);
    if (kalan == 0) free(self);
    return (uint32_t)kalan;
}

HRESULT CoCreateInstance(const GUID *sinif, void *dis, uint32_t baglam, const GUID *iid, void **nesne)
{
    if (!nesne) return E_POINTER;
    *nesne = NULL;
    if (!Esit(sinif, &CLSID_ShellLink)) return SINIF_YOK;
    Kisayol *k = calloc(1, sizeof(Kisayol));
    if (!k) return E_FAIL;
    k->baglanti = BaglantiTablosu;
    k->dosya = DosyaTablosu;
    k->sayac = 1;
    HRESULT sonuc = QueryInterface(k, iid, nesne);
    Release(k);
    return sonuc;
}
