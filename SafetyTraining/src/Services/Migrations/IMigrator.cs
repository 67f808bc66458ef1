/*
 * One database migration step, tied to the app version it applies to.
 */
using System;
using System.Threading.Tasks;

namespace SafetyTraining.Services.Migrations
{
    public interface IMigrator
    {
        Version AppliesToVersion { get; }
        Task<bool> Migrate();
    }
}
