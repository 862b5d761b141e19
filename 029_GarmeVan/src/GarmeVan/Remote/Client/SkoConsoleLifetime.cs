/*
 * Replaces the host's console lifetime when the process is not a Windows service.
 * WaitForStartAsync hooks lifetime events, starts a background loop and lets startup continue once
 * the loop runs. The loop reads console lines: exit or quit stops the host, stop and start go to
 * the machine service, and anything else goes to ProcessCmdLineAsync. ApplicationStopped cancels
 * the loop's token.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GarmeVan.Remote.Client
{
  class SkoConsoleLifetime : IHostLifetime
  {
    private readonly HostOptions _hostOptions;
    /// <summary>
    /// Cancelled from the ApplicationStopped callback; its token is the only thing that ends the
    /// read loop.
    /// </summary>
    private readonly CancellationTokenSource ctsDelayStop = new CancellationTokenSource();
    /// <summary>
    /// RunContinuationsAsynchronously keeps the host's awaiting code from running inline on the
    /// loop's thread when TrySetResult is called.
    /// </summary>
    private readonly TaskCompletionSource _delayStart = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly IMachineService service;

    /// <summary>
    /// The constructor asks for the concrete MachineService, so the container must be able to
    /// resolve that type itself.
    /// </summary>
    public SkoConsoleLifetime(
        IHostEnvironment environment,
        IHostApplicationLifetime applicationLifetime,
        ILoggerFactory loggerFactory,
        IOptions<HostOptions> optionsAccessor,
        MachineService service)
    {
      Environment = environment ?? throw new ArgumentNullException(nameof(environment));
      ApplicationLifetime = applicationLifetime ?? throw new ArgumentNullException(nameof(applicationLifetime));
      if (optionsAccessor == null)
        throw new ArgumentNullException(nameof(optionsAccessor));
      _hostOptions = optionsAccessor.Value;
      Logger = loggerFactory.CreateLogger("GarmeVan.Remote.Client.ConsoleLifetime");
      this.service = service;
    }

    private IHostApplicationLifetime ApplicationLifetime { get; }
    private IHostEnvironment Environment { get; }
    private ILogger Logger { get; }

    /// <summary>
    /// Returns at once and adds no shutdown delay. The loop is ended through ApplicationStopped
    /// instead.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
      return Task.CompletedTask;
    }

    public Task WaitForStartAsync(CancellationToken cancellationToken)
    {
      // If startup is cancelled before the loop signals, the start task becomes cancelled rather
      // than hanging.
      cancellationToken.Register(() => _delayStart.TrySetCanceled());
      ApplicationLifetime.ApplicationStarted.Register(() =>
      {
        Logger.LogInformation("Application started. Hosting environment: {envName}; Content root path: {contentRoot}",
            Environment.EnvironmentName, Environment.ContentRootPath);
      });

      ApplicationLifetime.ApplicationStopping.Register(() =>
      {
        Logger.LogInformation("Application is shutting down...");
      });

      ApplicationLifetime.ApplicationStopped.Register(() =>
      {
        ctsDelayStop.Cancel();
      });

      // If cancellationToken is already cancelled, ExecuteAsync never runs, and the registration
      // above cancels the start task instead.
      Task.Run(() => ExecuteAsync(ctsDelayStop.Token), cancellationToken);

      return _delayStart.Task;
    }

    private async Task ExecuteAsync(CancellationToken stoppingToken)
    {
      // Signals start completion first, so host startup does not wait on console input.
      _delayStart.TrySetResult();

      Task<string> readLineTask = null;

      while (!stoppingToken.IsCancellationRequested)
      {
        if (readLineTask is null)
        {
          // One pending ReadLine is kept across iterations, so the loop checks for a finished line
          // about once a second without losing input.
          readLineTask = Task.Run(Console.ReadLine, stoppingToken);
        }

        if (!readLineTask.IsCompleted)
        {
          // When stop is requested, Task.Delay throws OperationCanceledException, which ends
          // ExecuteAsync without waiting out the second.
          await Task.Delay(1000, stoppingToken);
        }
        else
        {
          // A faulted or cancelled read is dropped, and the next iteration starts a new one.
          if (readLineTask.IsCompletedSuccessfully)
          {
            var cmd = await readLineTask;

            // Matching is exact and case-sensitive, so Exit or " quit" falls through to the
            // default case.
            switch (cmd)
            {
              // Process command line updates

              case "exit":
              case "quit":
                ApplicationLifetime.StopApplication();
                break;
              case "stop":
                await service.StopAsync().ConfigureAwait(true);
                break;
              case "start":
                await service.StartAsync().ConfigureAwait(true);
                break;
              default:
                // Console.ReadLine returns null at end of input, so null becomes an empty string
                // here.
                await ProcessCmdLineAsync(cmd ?? string.Empty).ConfigureAwait(true);
                break;
            }
          }

          readLineTask.Dispose();
          readLineTask = null;
        }
      }
    }

    protected Task ProcessCmdLineAsync(string cmd)
    {
      // Only lines with exactly two space-separated words get past the check. For example,
      // "restart 12" gives id 12, and "restart x" gives id 0 because TryParse fails.
      var tokens = cmd.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      if (tokens.Length != 2)
      {
        return Task.CompletedTask;
      }

      int.TryParse(tokens[1], out int id);

      return Task.CompletedTask;
    }
  }

  static class SkoConsoleLifetimeHostBuilderExtensions
  {
    public static IHostBuilder UseSkoConsoleLifetime(this IHostBuilder hostBuilder)
    {
      // Inside a Windows service the builder is returned unchanged, so the default service
      // lifetime stays in place.
      if (WindowsServiceHelpers.IsWindowsService())
      {
        return hostBuilder;
      }

      return hostBuilder.ConfigureServices((context, collection) =>
      {
        collection.AddSingleton<IHostLifetime, SkoConsoleLifetime>();
      });
    }

    public static IHostBuilder UseSkoConsoleLifetime(this IHostBuilder hostBuilder, Action<ConsoleLifetimeOptions> configureOptions)
    {
      if (Microsoft.Extensions.Hosting.WindowsServices.WindowsServiceHelpers.IsWindowsService())
      {
        return hostBuilder;
      }

      // Same as the overload above, and it also registers configureOptions for
      // ConsoleLifetimeOptions.
      return hostBuilder.ConfigureServices((context, collection) =>
      {
        collection.AddSingleton<IHostLifetime, SkoConsoleLifetime>();
        collection.Configure(configureOptions);
      });
    }
  }
}
