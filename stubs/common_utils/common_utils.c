/* Stand-in for the analytics library common_utils (imported by CommonUtils.cs as "common_utils.dll",
 * CharSet.Ansi). It accepts every call and sends nothing. Every function answers 1, the code that
 * CommonUtilsResultHandler.Handle reads as None (success).
 * Built by BIM/CyteTra.csproj with the machine's cc into libcommon_utils.so. */

typedef struct { const char *name; const char *value; } GAParamsC;

int InitGA(int ga_env, const char *client_id, const char *dcc_name) { (void)ga_env; (void)client_id; (void)dcc_name; return 1; }

int ReportGA(const char *event, const GAParamsC *params, int count, int defer) { (void)event; (void)params; (void)count; (void)defer; return 1; }

int FlushGA(void) { return 1; }

int DestroyGA(void) { return 1; }
