/*
 * Provides a Serilog-based logging facade. TimexLog keeps one process-wide root logger: an
 * enriched fallback at first, then the configured logger that Init builds and also assigns to
 * Serilog.Log.Logger. It hands out TimexLogger instances that look up that root on every write, so
 * loggers created before Init still follow it afterwards. TimexLogger sends each call through
 * private Write methods, which skip disabled levels, prefix Debug messages with the caller name,
 * and ask TimexExceptionClassifier for an eventId and errorCode when an exception is given.
 * ExceptionOwnership then decides whether the call is the owner event, which carries the full
 * exception, or a reference event that points at the owner.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using TallaRen.Timex.TimexSharedStandard.CommonClasses;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    /// <summary>
    /// Maps an exception, or something it yields through EnumerateExceptions, to a fixed eventId
    /// and errorCode pair. With no match the result is Empty, whose HasValue is false, and callers
    /// then use their own defaults.
    /// </summary>
    internal static class TimexExceptionClassifier
    {
        public static TimexExceptionClassification Classify(Exception? exception)
        {
            // The first exception yielded here that passes any test decides the result. Within one
            // exception the tests run in the order written, so an earlier exception whose message
            // marks the bus as not ready wins over a later database failure in the same sequence.
            foreach (Exception current in TimexDatabaseConnectivityFailureDetector.EnumerateExceptions(exception))
            {
                if (IsBusNotReady(current))
                {
                    // The first argument becomes eventId and the second errorCode. Write and
                    // ResolveOwnerClassification bind them to the event under those property
                    // names.
                    return new TimexExceptionClassification("BusNotReady", "BUS_NOT_READY");
                }

                if (IsEndpointNotFound(current))
                {
                    return new TimexExceptionClassification("EndpointNotFound", "ENDPOINT_NOT_FOUND");
                }

                if (IsInvalidUri(current))
                {
                    return new TimexExceptionClassification("InvalidUri", "INVALID_URI");
                }

                if (IsScannerInitializationFailure(current))
                {
                    return new TimexExceptionClassification("ScannerInitFailed", "SCANNER_INIT_FAILED");
                }

                if (TimexDatabaseConnectivityFailureDetector.IsConnectivityFailureCandidate(current))
                {
                    return new TimexExceptionClassification("DatabaseConnectionFailed", "DATABASE_CONNECTION_FAILED");
                }

                if (TimexSmartecDeviceConnectionFailureDetector.IsDeviceConnectionFailure(current))
                {
                    return new TimexExceptionClassification("SmartecDeviceConnectionFailed", "SMARTEC_DEVICE_CONNECTION_FAILED");
                }
            }

            return TimexExceptionClassification.Empty;
        }

        private static bool IsBusNotReady(Exception exception)
        {
            // Only InvalidOperationException and its subclasses qualify. The markers are matched
            // as case-insensitive substrings, so a message such as "bus is NOT READY yet" does not
            // match, while "Bus is not ready, retrying" does.
            return exception is InvalidOperationException
                   && ContainsAnyMarker(exception.Message, BusNotReadyMarkers);
        }

        private static bool IsEndpointNotFound(Exception exception)
        {
            // The type is matched by its exact full name as a string, so no reference to
            // System.ServiceModel is needed here. A subclass with a different name does not match.
            return string.Equals(
                exception.GetType().FullName,
                "System.ServiceModel.EndpointNotFoundException",
                StringComparison.Ordinal);
        }

        private static bool IsInvalidUri(Exception exception)
        {
            // The is test catches UriFormatException and its subclasses, and the name comparison
            // also accepts a type with the same full name that is not this exact type.
            return exception is UriFormatException
                   || string.Equals(
                       exception.GetType().FullName,
                       typeof(UriFormatException).FullName,
                       StringComparison.Ordinal);
        }

        private static bool IsScannerInitializationFailure(Exception exception)
        {
            string typeName = exception.GetType().Name;
            // Message is coalesced to empty, so the IndexOf calls below never run on null.
            string message = exception.Message ?? string.Empty;

            // Step one needs scanner context, taken either from the exception type name or from
            // the message. For example, ScannerException with the message "Timeout during init"
            // passes this step through its type name.
            bool scannerContext = typeName.IndexOf("Scanner", StringComparison.OrdinalIgnoreCase) >= 0
                                  || message.IndexOf("scanner", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!scannerContext)
            {
                return false;
            }

            // Step two needs an initialization word in the message itself; a type name alone is
            // not enough. For example, a message of "scanner busy" has context but no such word,
            // so the result is false.
            return message.IndexOf("init", StringComparison.OrdinalIgnoreCase) >= 0
                   || message.IndexOf("initialize", StringComparison.OrdinalIgnoreCase) >= 0
                   || message.IndexOf("инициал", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool ContainsAnyMarker(string? message, IEnumerable<string> markers)
        {
            // A null, empty or whitespace message never matches. The null-forgiving operator only
            // quiets nullable analysis, because the first clause has already excluded null.
            return !string.IsNullOrWhiteSpace(message)
                   && markers.Any(marker => message!.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Phrases searched for by IsBusNotReady. The two Russian entries differ only in е versus
        /// ё, so either spelling of the message matches.
        /// </summary>
        private static readonly string[] BusNotReadyMarkers =
        {
            "Bus is not ready",
            "Шина сообщений RabbitMQ еще не готова",
            "Шина сообщений RabbitMQ ещё не готова"
        };
    }

    /// <summary>
    /// Immutable pair of eventId and errorCode. Both default(TimexExceptionClassification) and
    /// Empty carry two nulls.
    /// </summary>
    internal readonly struct TimexExceptionClassification
    {
        public TimexExceptionClassification(string? eventId, string? errorCode)
        {
            EventId = eventId;
            ErrorCode = errorCode;
        }

        public static TimexExceptionClassification Empty => new TimexExceptionClassification(null, null);

        public string? EventId { get; }

        public string? ErrorCode { get; }

        /// <summary>
        /// Needs both parts to be non-blank. For example, ("Custom", " ") counts as having no
        /// value, so Write would fall back to General and None.
        /// </summary>
        public bool HasValue => !string.IsNullOrWhiteSpace(EventId) && !string.IsNullOrWhiteSpace(ErrorCode);
    }

    /// <summary>
    /// Статический фасад логирования TIMEX поверх Serilog.
    /// Рекомендуемый production-стиль: <c>TimexLog.ForContext&lt;Type&gt;()</c>.
    /// </summary>
    public static class TimexLog
    {
        /// <summary>
        /// Lock object used only by Init to serialize the one-time replacement of the root logger.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Set to true only after both logger fields have been assigned. If the factory or settings
        /// reader throws, the flag stays false and a later Init call tries again.
        /// </summary>
        private static bool isInitialized;
        /// <summary>
        /// Starts as the fallback, so the facade can be used before Init runs. The lambdas from
        /// ForContext read this field on every write instead of capturing its value at creation
        /// time.
        /// </summary>
        private static ILogger logger = CreateFallbackLogger();

        /// <summary>
        /// Создаёт типизированный логгер с контекстом источника.
        /// </summary>
        /// <typeparam name="TSource">Тип-владелец логгера.</typeparam>
        /// <returns>Новый экземпляр <see cref="TimexLogger"/>.</returns>
        public static TimexLogger ForContext<TSource>()
        {
            return ForContext(typeof(TSource));
        }

        /// <summary>
        /// Создаёт типизированный логгер с контекстом источника.
        /// </summary>
        /// <param name="sourceType">Тип-владелец логгера.</param>
        /// <returns>Новый экземпляр <see cref="TimexLogger"/>.</returns>
        public static TimexLogger ForContext(Type sourceType)
        {
            if (sourceType == null)
            {
                throw new ArgumentNullException(nameof(sourceType));
            }

            // The lambda reads the static field at each write. A TimexLogger stored in a static
            // field before Init therefore switches to the configured root as soon as Init has run.
            return new TimexLogger(() => logger.ForContext(sourceType));
        }

        /// <summary>
        /// Создаёт типизированный логгер с контекстом источника.
        /// </summary>
        /// <param name="sourceContext">Имя контекста источника.</param>
        /// <returns>Новый экземпляр <see cref="TimexLogger"/>.</returns>
        public static TimexLogger ForContext(string sourceContext)
        {
            if (sourceContext == null)
            {
                throw new ArgumentNullException(nameof(sourceContext));
            }

            // Binds the SourceContext property under the same name that Serilog's ForContext(Type)
            // uses, but with a caller-chosen text instead of a type name.
            return new TimexLogger(() => logger.ForContext("SourceContext", sourceContext));
        }

        /// <summary>
        /// Оборачивает существующий Serilog-логгер во фасад TIMEX.
        /// </summary>
        /// <param name="serilogLogger">Существующий Serilog-логгер.</param>
        /// <returns>Фасад <see cref="TimexLogger"/>.</returns>
        public static TimexLogger Wrap(ILogger serilogLogger)
        {
            if (serilogLogger == null)
            {
                throw new ArgumentNullException(nameof(serilogLogger));
            }

            // The given logger is captured as is. Unlike the ForContext results, this wrapper does
            // not switch to the root logger that Init installs later.
            return new TimexLogger(serilogLogger);
        }

        /// <summary>
        /// Проверяет, что исключение technically попало в логи с уровня Error и выше.
        /// </summary>
        /// <param name="exception">Проверяемое исключение.</param>
        /// <returns><c>true</c> если исключение уже отмечено как Error/Fatal.</returns>
        public static bool IsExceptionLoggedAtErrorOrHigher(Exception? exception)
        {
            // The answer comes entirely from ExceptionOwnership, which records the level at which
            // the owner event for an exception was written.
            return ExceptionOwnership.IsLoggedAtOrAbove(exception, LogEventLevel.Error);
        }

        /// <summary>
        /// Инициализирует singleton-логгер TIMEX.
        /// Повторные вызовы после первой успешной инициализации игнорируются.
        /// </summary>
        /// <param name="processNameOverride">Необязательное имя процесса для подкаталога журналов.</param>
        public static void Init(string? processNameOverride = null)
        {
            // Fast path without the lock once initialization has finished.
            if (isInitialized)
            {
                return;
            }

            lock (SyncRoot)
            {
                // Checked again under the lock, because another thread may have finished Init
                // between the first check and this thread taking the lock.
                if (isInitialized)
                {
                    return;
                }

                // Builds the root logger, then publishes it to both this facade and Serilog's
                // static logger, and only then sets the flag.
                logger = TimexRootLoggerFactory.Create(TimexLogSettingsReader.Read(processNameOverride));
                // Code that logs through Serilog.Log directly then shares the same pipeline as the
                // facade.
                Serilog.Log.Logger = logger;
                isInitialized = true;
            }

            // Only the thread that performed the initialization gets here, because the other paths
            // return early, so the banner is written once per successful Init. It runs outside the
            // lock, so writing the banner does not hold SyncRoot.
            LogStartupBanner();
        }

        private static void LogStartupBanner()
        {
            TimexLogger startupLogger = ForContext(typeof(TimexLog));
            TimexEnvironmentInfoLogger.LogStartupBanner(startupLogger);
        }

        private static ILogger CreateFallbackLogger()
        {
            // The configuration has enrichers but no WriteTo, so events written before Init are
            // enriched and then reach no sink. The environment field is fixed to production here.
            return new LoggerConfiguration()
                .Enrich.With(new TimexStaticLogFieldsEnricher("production"))
                .Enrich.With(new TimexDiagnosticContextEnricher())
                .CreateLogger();
        }
    }

    /// <summary>
    /// Adds process-level fields to each event. Environment, process id and service name are
    /// captured once in the constructor; machine, thread and buildVersion are read for each event.
    /// </summary>
    internal sealed class TimexStaticLogFieldsEnricher : ILogEventEnricher
    {
        private readonly string environment;
        private readonly int processId;
        private readonly string serviceName;

        public TimexStaticLogFieldsEnricher(string environmentName)
        {
            environment = environmentName;
            processId = Process.GetCurrentProcess().Id;
            serviceName = TimexProcessNameHelper.GetTimexAppName();
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // AddPropertyIfAbsent keeps any value already on the event, so the defaults General
            // and None below only fill in when no eventId or errorCode was bound.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("service", serviceName));
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("machine", Environment.MachineName));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("pid", processId));
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("thread", Thread.CurrentThread.ManagedThreadId));
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("buildVersion", VersionHelper.FullVersion));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("environment", environment));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("eventId", "General"));
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("errorCode", "None"));
        }
    }

    /// <summary>
    /// Copies trace identifiers from the ambient TimexDiagnosticContext. Each one is added only
    /// when it is non-blank, so an empty id never appears as an empty property.
    /// </summary>
    internal sealed class TimexDiagnosticContextEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // Without a current context, the event gets none of these fields.
            if (!TimexDiagnosticContext.Current.HasValue)
            {
                return;
            }

            TimexDiagnosticSnapshot diagnostics = TimexDiagnosticContext.Current.Value;

            if (!string.IsNullOrWhiteSpace(diagnostics.OperationId))
            {
                logEvent.AddPropertyIfAbsent(
                    propertyFactory.CreateProperty("operationId", diagnostics.OperationId));
            }

            if (!string.IsNullOrWhiteSpace(diagnostics.TraceId))
            {
                logEvent.AddPropertyIfAbsent(
                    propertyFactory.CreateProperty("traceId", diagnostics.TraceId));
            }

            if (!string.IsNullOrWhiteSpace(diagnostics.SpanId))
            {
                logEvent.AddPropertyIfAbsent(
                    propertyFactory.CreateProperty("spanId", diagnostics.SpanId));
            }

            if (!string.IsNullOrWhiteSpace(diagnostics.TraceParent))
            {
                logEvent.AddPropertyIfAbsent(
                    propertyFactory.CreateProperty("traceparent", diagnostics.TraceParent));
            }
        }
    }

    /// <summary>
    /// Типизированный фасад логгера TIMEX.
    /// </summary>
    public sealed class TimexLogger
    {
        /// <summary>
        /// Called on every write. Loggers derived through WithEvent, WithProperty or WithProperties
        /// therefore rebuild their ForContext chain on each call, starting from whatever this
        /// accessor returns at that moment.
        /// </summary>
        private readonly Func<ILogger> loggerAccessor;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="TimexLogger"/>.
        /// </summary>
        /// <param name="logger">Внутренний Serilog-логгер.</param>
        internal TimexLogger(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // Constant accessor for a logger that was supplied directly, as in Wrap.
            loggerAccessor = () => logger;
        }

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="TimexLogger"/>.
        /// </summary>
        /// <param name="loggerAccessor">Фабрика получения внутреннего Serilog-логгера.</param>
        internal TimexLogger(Func<ILogger> loggerAccessor)
        {
            this.loggerAccessor = loggerAccessor ?? throw new ArgumentNullException(nameof(loggerAccessor));
        }

        /// <summary>
        /// Возвращает внутренний Serilog-логгер для расширенных сценариев.
        /// </summary>
        public ILogger SerilogLogger => ResolveLogger();

        /// <summary>
        /// Проверяет, включен ли уровень логирования для текущего логгера.
        /// </summary>
        /// <param name="level">Проверяемый уровень.</param>
        /// <returns><c>true</c> если уровень активен.</returns>
        public bool IsEnabled(LogEventLevel level)
        {
            // Goes through ResolveLogger, so it throws InvalidOperationException if the accessor
            // yields null.
            return SerilogLogger.IsEnabled(level);
        }

        /// <summary>
        /// Записывает debug-сообщение.
        /// </summary>
        /// <param name="messageTemplate">Шаблон сообщения Serilog.</param>
        /// <param name="memberName">Имя вызывающего метода. Тип не string, чтобы строковое значение параметра шаблона выбирало Debug&lt;T&gt;, а не эту перегрузку.</param>
        public void Debug(
            string messageTemplate,
            [CallerMemberName] IEquatable<string>? memberName = null)
        {
            // When CallerMemberName supplies the name, ToString returns it unchanged. An explicit
            // null gives an empty name and therefore no prefix. Only the Debug family passes
            // includeMemberName as true.
            Write(LogEventLevel.Debug, messageTemplate, includeMemberName: true, memberName: memberName?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Записывает debug-сообщение с одним параметром.
        /// </summary>
        public void Debug<T>(string messageTemplate, T propertyValue,
            [CallerMemberName] string memberName = "")
        {
            // The array always has one element, even when the value is null, so Write takes the
            // path that passes property values.
            Write(LogEventLevel.Debug, messageTemplate, new object?[] { propertyValue }!, includeMemberName: true, memberName: memberName);
        }

        /// <summary>
        /// Записывает debug-сообщение с двумя параметрами.
        /// </summary>
        public void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1,
            [CallerMemberName] string memberName = "")
        {
            Write(LogEventLevel.Debug, messageTemplate, new object?[] { propertyValue0, propertyValue1 }!, includeMemberName: true, memberName: memberName);
        }

        /// <summary>
        /// Записывает debug-сообщение с тремя параметрами.
        /// </summary>
        public void Debug<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2,
            [CallerMemberName] string memberName = "")
        {
            Write(LogEventLevel.Debug, messageTemplate, new object?[] { propertyValue0, propertyValue1, propertyValue2 }!, includeMemberName: true,
                memberName: memberName);
        }

        /// <summary>
        /// Записывает debug-сообщение с исключением.
        /// </summary>
        /// <param name="memberName">Имя вызывающего метода. Тип не string, чтобы строковое значение параметра шаблона выбирало Debug&lt;T&gt;, а не эту перегрузку.</param>
        public void Debug(Exception exception, string messageTemplate,
            [CallerMemberName] IEquatable<string>? memberName = null)
        {
            Write(LogEventLevel.Debug, exception, messageTemplate, includeMemberName: true, memberName: memberName?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Записывает debug-сообщение с исключением и одним параметром.
        /// </summary>
        public void Debug<T>(Exception exception, string messageTemplate, T propertyValue,
            [CallerMemberName] string memberName = "")
        {
            Write(LogEventLevel.Debug, exception, messageTemplate, new object?[] { propertyValue }!, includeMemberName: true, memberName: memberName);
        }

        /// <summary>
        /// Записывает debug-сообщение с исключением и двумя параметрами.
        /// </summary>
        public void Debug<T0, T1>(
            Exception exception,
            string messageTemplate,
            T0 propertyValue0,
            T1 propertyValue1,
            [CallerMemberName] string memberName = "")
        {
            Write(
                LogEventLevel.Debug,
                exception,
                messageTemplate,
                new object?[] { propertyValue0, propertyValue1 }!,
                includeMemberName: true,
                memberName: memberName);
        }

        /// <summary>
        /// Записывает debug-сообщение с исключением и тремя параметрами.
        /// </summary>
        public void Debug<T0, T1, T2>(
            Exception exception,
            string messageTemplate,
            T0 propertyValue0,
            T1 propertyValue1,
            T2 propertyValue2,
            [CallerMemberName] string memberName = "")
        {
            Write(
                LogEventLevel.Debug,
                exception,
                messageTemplate,
                new object?[] { propertyValue0, propertyValue1, propertyValue2 }!,
                includeMemberName: true,
                memberName: memberName);
        }

        /// <summary>
        /// Записывает информационное сообщение.
        /// </summary>
        public void Information(string messageTemplate)
        {
            // Information, Warning and Error calls add no caller-name prefix, unlike Debug.
            Write(LogEventLevel.Information, messageTemplate);
        }

        /// <summary>
        /// Записывает информационное сообщение со структурными параметрами.
        /// </summary>
        public void Information(string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Information, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает информационное сообщение с исключением.
        /// </summary>
        public void Information(Exception exception, string messageTemplate)
        {
            Write(LogEventLevel.Information, exception, messageTemplate);
        }

        /// <summary>
        /// Записывает информационное сообщение с исключением и структурными параметрами.
        /// </summary>
        public void Information(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Information, exception, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает предупреждение.
        /// </summary>
        public void Warning(string messageTemplate)
        {
            Write(LogEventLevel.Warning, messageTemplate);
        }

        /// <summary>
        /// Записывает предупреждение со структурными параметрами.
        /// </summary>
        public void Warning(string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Warning, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает предупреждение с исключением.
        /// </summary>
        public void Warning(Exception exception, string messageTemplate)
        {
            Write(LogEventLevel.Warning, exception, messageTemplate);
        }

        /// <summary>
        /// Записывает предупреждение с исключением и структурными параметрами.
        /// </summary>
        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Warning, exception, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает ошибку.
        /// </summary>
        public void Error(string messageTemplate)
        {
            Write(LogEventLevel.Error, messageTemplate);
        }

        /// <summary>
        /// Записывает ошибку со структурными параметрами.
        /// </summary>
        public void Error(string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Error, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает ошибку с исключением.
        /// </summary>
        public void Error(Exception exception)
        {
            // Uses a fixed Russian template, so callers that pass only an exception still produce
            // a message.
            Write(LogEventLevel.Error, exception, "Обработанное исключение");
        }

        /// <summary>
        /// Записывает ошибку с исключением.
        /// </summary>
        public void Error(Exception exception, string messageTemplate)
        {
            Write(LogEventLevel.Error, exception, messageTemplate);
        }

        /// <summary>
        /// Записывает ошибку с исключением и структурными параметрами.
        /// </summary>
        public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Error, exception, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Создаёт новый логгер с привязанным кодом события.
        /// </summary>
        public TimexLogger WithEvent(string eventId, string? errorCode = null)
        {
            // Both values are checked on each resolve, and a blank one is left unbound. With
            // errorCode left as null, only eventId is attached.
            return new TimexLogger(() =>
            {
                ILogger logger = ResolveLogger();

                if (!string.IsNullOrWhiteSpace(eventId))
                {
                    logger = logger.ForContext("eventId", eventId);
                }

                if (!string.IsNullOrWhiteSpace(errorCode))
                {
                    logger = logger.ForContext("errorCode", errorCode);
                }

                return logger;
            });
        }

        /// <summary>
        /// Создаёт новый логгер с дополнительным свойством.
        /// </summary>
        public TimexLogger WithProperty(string propertyName, object? propertyValue)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("Имя свойства не задано.", nameof(propertyName));
            }

            // The name is validated now, when the logger is created. destructureObjects asks
            // Serilog to capture the object's structure instead of its ToString text.
            return new TimexLogger(() => ResolveLogger().ForContext(propertyName, propertyValue, destructureObjects: true));
        }

        /// <summary>
        /// Создаёт новый логгер с пакетом дополнительных свойств.
        /// </summary>
        public TimexLogger WithProperties(IReadOnlyDictionary<string, object?> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // Evaluated at each write, starting from the resolved base logger and binding pairs in
            // the dictionary's enumeration order. Blank keys are skipped. Because the dictionary
            // reference is kept, later changes to that same object show up in later events.
            return new TimexLogger(() =>
                properties.Where(pair => !string.IsNullOrWhiteSpace(pair.Key)).Aggregate(
                    ResolveLogger(),
                    (current, pair) => current.ForContext(pair.Key, pair.Value, destructureObjects: true)));
        }

        /// <summary>
        /// Записывает предупреждение не чаще одного раза в окно, остальные случаи подавляет.
        /// </summary>
        public void WarningRateLimited(string rateLimitKey, TimeSpan window, string messageTemplate, params object[] propertyValues)
        {
            // One emission per window; the rate-limited variants all pass a maximum of 1.
            WriteRateLimited(LogEventLevel.Warning, rateLimitKey, window, 1, null, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает предупреждение с исключением не чаще одного раза в окно.
        /// </summary>
        public void WarningRateLimited(string rateLimitKey, TimeSpan window, Exception exception, string messageTemplate, params object[] propertyValues)
        {
            WriteRateLimited(LogEventLevel.Warning, rateLimitKey, window, 1, exception, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает информационное сообщение не чаще одного раза в окно, остальные случаи подавляет.
        /// </summary>
        public void InformationRateLimited(string rateLimitKey, TimeSpan window, string messageTemplate, params object[] propertyValues)
        {
            WriteRateLimited(LogEventLevel.Information, rateLimitKey, window, 1, null, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает информационное сообщение с исключением не чаще одного раза в окно.
        /// </summary>
        public void InformationRateLimited(string rateLimitKey, TimeSpan window, Exception exception, string messageTemplate, params object[] propertyValues)
        {
            WriteRateLimited(LogEventLevel.Information, rateLimitKey, window, 1, exception, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает ошибку owner-границы и помечает исключение техническим owner-событием.
        /// Если исключение не распознано classifier-ом, используются переданные <paramref name="eventId"/> и <paramref name="errorCode"/>.
        /// </summary>
        /// <param name="exception">Исключение, описывающее ошибку.</param>
        /// <param name="eventId">Fallback eventId для non-business ошибки, неизвестной classifier-у.</param>
        /// <param name="errorCode">Fallback errorCode для non-business ошибки, неизвестной classifier-у.</param>
        /// <param name="messageTemplate">Шаблон сообщения Serilog.</param>
        /// <param name="propertyValues">Структурные параметры сообщения.</param>
        public void ErrorOwner(
            Exception exception,
            string eventId,
            string errorCode,
            string messageTemplate = "Обработанное исключение",
            params object[] propertyValues)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // Runs before classification and before the event is built, the same step Write takes
            // after its level check.
            TimexDiagnosticContext.EnsureCurrent();

            // The classifier wins over the arguments. See ResolveOwnerClassification for the
            // fallback rules.
            TimexExceptionClassification classification = ResolveOwnerClassification(exception, eventId, errorCode);
            // Whatever decision comes back, this method always writes the full exception as the
            // owner event. The decision contributes only its RootCause, through
            // BuildExceptionLogger.
            ExceptionOwnershipDecision ownershipDecision = ExceptionOwnership.Resolve(exception, classification.EventId, LogEventLevel.Error);
            ILogger logger = ResolveLogger();
            ILogger exceptionLogger = BuildExceptionLogger(logger, exception, classification.EventId, classification.ErrorCode, ownershipDecision);
            // There is no IsEnabled check here, so level filtering is left to the Serilog logger
            // itself.
            WriteOwnerException(exceptionLogger, LogEventLevel.Error, exception, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Записывает только ссылку на уже зафиксированное owner-исключение без второго stack trace.
        /// </summary>
        /// <param name="exception">Перехваченное исключение.</param>
        /// <param name="ownerEventId">eventId owner-события.</param>
        /// <param name="rootCause">Необязательный root cause, если его нужно задать явно.</param>
        /// <param name="messageTemplate">Шаблон сообщения Serilog.</param>
        public void ErrorReference(
            Exception exception,
            string ownerEventId,
            string? rootCause = null,
            string messageTemplate = "Повторное исключение. Полный stack trace находится в owner-событии.")
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            TimexDiagnosticContext.EnsureCurrent();

            ILogger logger = ResolveLogger();
            // An explicit rootCause wins; a blank one is computed from the exception by
            // ExceptionOwnership.
            string resolvedRootCause = string.IsNullOrWhiteSpace(rootCause)
                ? ExceptionOwnership.CalculateRootCause(exception)
                : rootCause!;
            // The decision is built locally, with IsOwner false and only the owner eventId and
            // root cause set. The reference event therefore carries ownerEventId and rootCause but
            // none of the owner operation, trace or timestamp fields, and ExceptionOwnership is
            // not consulted.
            ILogger referenceLogger = BuildReferenceLogger(
                logger,
                new ExceptionOwnershipDecision(
                    false,
                    ownerEventId,
                    resolvedRootCause,
                    null,
                    null,
                    null,
                    null));
            // Written without the exception object, so no stack trace appears. The template also
            // receives no property values.
            referenceLogger.Write(LogEventLevel.Error, messageTemplate);
        }

        /// <summary>
        /// For example, "Load" with "Started" gives "Load: Started", "Load" with an empty template
        /// gives "Load", and an empty name returns the template unchanged.
        /// </summary>
        private static string PrefixMessageWithMemberName(string messageTemplate, string memberName)
        {
            string normalizedMemberName = NormalizeMemberName(memberName);
            if (string.IsNullOrEmpty(normalizedMemberName))
            {
                return messageTemplate;
            }

            if (!string.IsNullOrEmpty(messageTemplate))
            {
                return $"{normalizedMemberName}: {messageTemplate}";
            }

            return normalizedMemberName;
        }

        /// <summary>
        /// Removes generated wrappers first, then maps special names. For example, ".ctor" becomes
        /// "ctor", "get_Count" becomes "Count", and "remove_Changed" becomes "Changed"; any other
        /// name is returned as is.
        /// </summary>
        private static string NormalizeMemberName(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                return memberName;
            }

            string normalizedMemberName = UnwrapCompilerGeneratedMemberName(memberName);

            if (string.IsNullOrEmpty(normalizedMemberName))
            {
                return normalizedMemberName;
            }
            
            return normalizedMemberName switch
            {
                ".ctor" => "ctor",
                ".cctor" => "cctor",
                _ when normalizedMemberName.StartsWith("get_", StringComparison.Ordinal) => normalizedMemberName.Substring(4),
                _ when normalizedMemberName.StartsWith("set_", StringComparison.Ordinal) => normalizedMemberName.Substring(4),
                _ when normalizedMemberName.StartsWith("add_", StringComparison.Ordinal) => normalizedMemberName.Substring(4),
                _ when normalizedMemberName.StartsWith("remove_", StringComparison.Ordinal) => normalizedMemberName.Substring(7),
                _ => normalizedMemberName
            };
        }

        /// <summary>
        /// Strips leading angle-bracket wrappers by keeping the text between the first '&lt;' and
        /// the first '&gt;'. For example, "&lt;Run&gt;b__0_0" becomes "Run".
        /// </summary>
        private static string UnwrapCompilerGeneratedMemberName(string memberName)
        {
            while (!string.IsNullOrEmpty(memberName)
                   && memberName[0] == '<')
            {
                int generatedNameEnd = memberName.IndexOf('>');
                // Stops when there is no '>' (an index of -1 would make Substring throw) or when
                // '>' directly follows '<'. In that case the name is kept as is; for example,
                // "<>c" is returned unchanged instead of becoming empty.
                if (generatedNameEnd <= 1)
                {
                    break;
                }

                memberName = memberName.Substring(1, generatedNameEnd - 1);
            }

            return memberName;
        }

        private void Write(
            LogEventLevel level,
            string messageTemplate,
            object[]? propertyValues = null,
            bool includeMemberName = false,
            string memberName = "")
        {
            ILogger logger = ResolveLogger();

            // The level check comes first, so a disabled level costs neither EnsureCurrent nor
            // template building.
            if (!logger.IsEnabled(level))
            {
                return;
            }

            TimexDiagnosticContext.EnsureCurrent();

            string resolvedMessageTemplate = PrepareMessageTemplate(messageTemplate, includeMemberName, memberName);

            // A null or empty array uses the overload without values.
            if (propertyValues == null || propertyValues.Length == 0)
            {
                logger.Write(level, resolvedMessageTemplate);
                return;
            }

            logger.Write(level, resolvedMessageTemplate, propertyValues);
        }

        private void Write(
            LogEventLevel level,
            Exception exception,
            string messageTemplate,
            object[]? propertyValues = null,
            bool includeMemberName = false,
            string memberName = "")
        {
            // A null exception falls back to the plain path, so no classification or ownership
            // takes place.
            if (exception == null)
            {
                Write(level, messageTemplate, propertyValues, includeMemberName, memberName);
                return;
            }

            ILogger logger = ResolveLogger();
            if (!logger.IsEnabled(level))
            {
                return;
            }

            TimexDiagnosticContext.EnsureCurrent();

            string resolvedMessageTemplate = PrepareMessageTemplate(messageTemplate, includeMemberName, memberName);
            TimexExceptionClassification classification = TimexExceptionClassifier.Classify(exception);
            // Unclassified exceptions get General and None, the same defaults the static-fields
            // enricher uses.
            string resolvedEventId = classification.HasValue ? classification.EventId! : "General";
            string resolvedErrorCode = classification.HasValue ? classification.ErrorCode! : "None";
            // ExceptionOwnership decides whether this call owns the exception. OwnerLogLevel
            // reports the level at which the owner event was recorded, if there is one.
            ExceptionOwnershipDecision ownershipDecision = ExceptionOwnership.Resolve(exception, resolvedEventId, level);
            bool shouldAttachReferenceException = ShouldIncludeReferenceStackTrace(level, ownershipDecision.OwnerLogLevel);

            // Owner path: the full exception is written, with eventId, errorCode, rootCause and
            // exceptionType bound to the event.
            if (ownershipDecision.IsOwner)
            {
                ILogger exceptionLogger = BuildExceptionLogger(logger, exception, resolvedEventId, resolvedErrorCode, ownershipDecision);
                WriteOwnerException(exceptionLogger, level, exception, resolvedMessageTemplate, propertyValues);
                return;
            }

            // Reference path: fixed reference ids plus the owner's details, and the stack trace
            // only when shouldAttachReferenceException is true.
            ILogger referenceLogger = BuildReferenceLogger(logger, ownershipDecision);
            WriteReferenceException(referenceLogger, level, resolvedMessageTemplate, propertyValues, shouldAttachReferenceException ? exception : null);
            if (shouldAttachReferenceException)
            {
                // Raises the recorded owner level. For example, if the owner was written at
                // Warning, the first Error reference attaches the exception and records Error, so
                // a later Error reference sees Error and writes no stack trace.
                ExceptionOwnership.UpdateOwnerLogLevel(exception, level);
            }
        }

        private static string PrepareMessageTemplate(string messageTemplate, bool includeMemberName, string memberName)
        {
            if (!includeMemberName)
            {
                return messageTemplate;
            }

            return PrefixMessageWithMemberName(messageTemplate, memberName);
        }

        /// <summary>
        /// True only for an Error call whose owner is unknown or was recorded below Error. Owner at
        /// Warning with an Error call gives true; owner at Error gives false; any Information call
        /// gives false, because the levels order from Verbose up to Fatal.
        /// </summary>
        private static bool ShouldIncludeReferenceStackTrace(LogEventLevel level, LogEventLevel? ownerLogLevel)
        {
            return level == LogEventLevel.Error
                   && (!ownerLogLevel.HasValue || ownerLogLevel.Value < LogEventLevel.Error);
        }

        /// <summary>
        /// For example, a database failure gives DatabaseConnectionFailed and
        /// DATABASE_CONNECTION_FAILED whatever the arguments. An unclassified exception with
        /// ("Sync", "SYNC_FAILED") keeps both arguments, and with ("Sync", "") it gives ("Sync",
        /// "None").
        /// </summary>
        private static TimexExceptionClassification ResolveOwnerClassification(
            Exception exception,
            string eventId,
            string errorCode)
        {
            TimexExceptionClassification classification = TimexExceptionClassifier.Classify(exception);
            if (!string.IsNullOrWhiteSpace(errorCode) && !classification.HasValue)
            {
                return new TimexExceptionClassification(eventId, errorCode);
            }

            return classification.HasValue
                ? classification
                : new TimexExceptionClassification(eventId, "None");
        }

        /// <summary>
        /// Binds each non-blank field in turn. A blank eventId, possible when ErrorOwner receives
        /// one for an unclassified exception, leaves eventId unbound.
        /// </summary>
        private static ILogger BuildExceptionLogger(
            ILogger logger,
            Exception? exception,
            string? eventId,
            string? errorCode,
            ExceptionOwnershipDecision ownershipDecision)
        {
            ILogger exceptionLogger = logger;

            if (!string.IsNullOrWhiteSpace(eventId))
            {
                exceptionLogger = exceptionLogger.ForContext("eventId", eventId);
            }

            if (!string.IsNullOrWhiteSpace(errorCode))
            {
                exceptionLogger = exceptionLogger.ForContext("errorCode", errorCode);
            }

            if (!string.IsNullOrWhiteSpace(ownershipDecision.RootCause))
            {
                exceptionLogger = exceptionLogger.ForContext("rootCause", ownershipDecision.RootCause);
            }

            if (exception != null)
            {
                // This is the short type name, without the namespace.
                exceptionLogger = exceptionLogger.ForContext("exceptionType", exception.GetType().Name);
            }

            return exceptionLogger;
        }

        /// <summary>
        /// Builds the context for a reference event. eventId and errorCode are always the fixed
        /// value ExceptionReference, and each owner field from the decision is added only when it
        /// is non-blank.
        /// </summary>
        private static ILogger BuildReferenceLogger(
            ILogger logger,
            ExceptionOwnershipDecision ownershipDecision)
        {
            ILogger referenceLogger = logger.ForContext("eventId", "ExceptionReference");
            referenceLogger = referenceLogger.ForContext("errorCode", "ExceptionReference");

            if (!string.IsNullOrWhiteSpace(ownershipDecision.OwnerEventId))
            {
                referenceLogger = referenceLogger.ForContext(
                    "ownerEventId",
                    ownershipDecision.OwnerEventId);
            }

            if (!string.IsNullOrWhiteSpace(ownershipDecision.RootCause))
            {
                referenceLogger = referenceLogger.ForContext(
                    "rootCause",
                    ownershipDecision.RootCause);
            }

            if (!string.IsNullOrWhiteSpace(ownershipDecision.OwnerOperationId))
            {
                referenceLogger = referenceLogger.ForContext(
                    "ownerOperationId",
                    ownershipDecision.OwnerOperationId);
            }

            if (!string.IsNullOrWhiteSpace(ownershipDecision.OwnerTraceId))
            {
                referenceLogger = referenceLogger.ForContext(
                    "ownerTraceId",
                    ownershipDecision.OwnerTraceId);
            }

            if (!string.IsNullOrWhiteSpace(ownershipDecision.OwnerTimestamp))
            {
                referenceLogger = referenceLogger.ForContext(
                    "ownerTimestamp",
                    ownershipDecision.OwnerTimestamp);
            }

            return referenceLogger;
        }

        /// <summary>
        /// Writes the exception with its stack trace, choosing the overload by whether property
        /// values were given.
        /// </summary>
        private static void WriteOwnerException(
            ILogger logger,
            LogEventLevel level,
            Exception exception,
            string messageTemplate,
            object[]? propertyValues)
        {
            if (propertyValues == null || propertyValues.Length == 0)
            {
                logger.Write(level, exception, messageTemplate);
                return;
            }
#pragma warning disable SERILOG001
            logger.Write(level, exception, messageTemplate, propertyValues);
#pragma warning restore SERILOG001
        }

        /// <summary>
        /// Appends to the template a fixed sentence that points to the owner event, or uses the
        /// full fixed sentence when the template is blank. Then one of four overloads is chosen,
        /// depending on whether values and an exception are present.
        /// </summary>
        private static void WriteReferenceException(
            ILogger logger,
            LogEventLevel level,
            string messageTemplate,
            object[]? propertyValues,
            Exception? exception)
        {
            string resolvedMessageTemplate = string.IsNullOrWhiteSpace(messageTemplate)
                ? "Повторное исключение. Полный stack trace находится в owner-событии."
                : messageTemplate + ". Полный stack trace находится в owner-событии.";

            if (propertyValues == null || propertyValues.Length == 0)
            {
                if (exception == null)
                {
                    logger.Write(level, resolvedMessageTemplate);
                }
                else
                {
                    logger.Write(level, exception, resolvedMessageTemplate);
                }

                return;
            }

            if (exception == null)
            {
                logger.Write(level, resolvedMessageTemplate, propertyValues);
                return;
            }

            logger.Write(level, exception, resolvedMessageTemplate, propertyValues);
        }

        private void WriteRateLimited(
            LogEventLevel level,
            string rateLimitKey,
            TimeSpan window,
            int maxEmitsPerWindow,
            Exception? exception,
            string messageTemplate,
            object[] propertyValues)
        {
            // The rate-limit decision is keyed only by rateLimitKey; no logger identity is passed,
            // so the same key counts together wherever it is used.
            TimexLogRateLimitDecision decision = TimexLogRateLimiter.Register(rateLimitKey, window, maxEmitsPerWindow);
            if (!decision.ShouldLog)
            {
                return;
            }

            // When events were suppressed in the previous window, a summary is written before the
            // current event.
            if (decision.SuppressedCountFromPreviousWindow > 0)
            {
                Dictionary<string, object?> suppressionFields = new Dictionary<string, object?>
                {
                    ["suppressedCount"] = decision.SuppressedCountFromPreviousWindow,
                    ["rateLimitWindowMs"] = (int)window.TotalMilliseconds
                };

                TimexLogger summaryLogger = WithProperties(suppressionFields);
                // Always written at Information, whatever level the limited event uses.
                summaryLogger.Information(
                    "Повторяющееся событие подавлялось rate-limit. RateLimitKey={RateLimitKey}",
                    rateLimitKey);
            }

            Dictionary<string, object?> fields = new Dictionary<string, object?>
            {
                ["retryAttempt"] = decision.CurrentEventIndexInWindow,
                ["rateLimitWindowMs"] = (int)window.TotalMilliseconds
            };

            TimexLogger logger = WithProperties(fields);
            if (exception == null)
            {
                // This calls the private Write on the derived instance, so rate-limited messages
                // never get a caller-name prefix.
                logger.Write(level, messageTemplate, propertyValues, false, "");
                return;
            }

            logger.Write(level, exception, messageTemplate, propertyValues, false, "");
        }

        /// <summary>
        /// Any exception thrown by the accessor propagates to the caller. A null result is turned
        /// into InvalidOperationException.
        /// </summary>
        private ILogger ResolveLogger()
        {
            ILogger? resolvedLogger = loggerAccessor();
            return resolvedLogger ?? throw new InvalidOperationException("Не удалось получить экземпляр логгера.");
        }
    }
}
