/*
 * Immutable record pairing a readiness flag with a nullable, three-state check result.
 */
namespace BrinoLio;

internal sealed record AboutUpdateState(
    bool Ready,
    bool? CheckSucceeded);
