/*
 * Record of language, search and startup settings; StartupPages compares by reference, not
 * contents.
 */
using System.Collections.Generic;

namespace BrinoLio;

internal sealed record SettingsState(
    string Language,
    string SearchEngine,
    string StartupMode,
    List<string> StartupPages);
