/*
 * Dispatches remote requests by their runtime type and returns a response stamped with this
 * assembly's version, reporting expected failures through the response's ExceptionInfo. Activity
 * execution and XPath element lookups finish within the call and return their result directly.
 * Element selection works differently: a start request launches it on a dedicated thread and
 * returns at once. Later ping requests read or cancel that selection through the task and
 * cancellation source kept in two shared fields. The visual provider is chosen per request from
 * the provider name the request carries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security;
using System.Windows.Forms;
using BR.Core;
using BR.Remote;
using BR.Remote.Commands;
using BR.Remote.Serialization;
using BR.XPath;
using RemoteExecutor.Extensions;
using VisualProvider;
using VisualProvider.Remote.Commands;
using Desktop.Core;
using Gma.System.MouseKeyHook;
using Recorder.UIElementTracking;
using NLog;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RemoteExecutor
{
    /// <summary>
    /// Implements for <see cref="RemoteExecutor"/> request processing.
    /// </summary>
    internal sealed class RequestProcessor : IRequestProcessor
    {
        /// <summary>
        /// Applied to each incoming activity before it executes.
        /// </summary>
        private readonly IActivitySetup _incomingSetup;
        /// <summary>
        /// Applied to the activity only after it has executed successfully.
        /// </summary>
        private readonly IActivitySetup _outgoingSetup;
        private readonly ILogger _logger;
        /// <summary>
        /// The selection that is running or finished last. It is null until the first start request
        /// and is never reset, so pings keep returning the last outcome.
        /// </summary>
        private Task<XPathSettings> _elementSelectorTask;
        /// <summary>
        /// Belongs to the current selection; the next start request disposes and replaces it, and a
        /// ping with IsCanceled cancels it.
        /// </summary>
        private CancellationTokenSource _elementSelectorCancellation;
        /// <summary>
        /// How long each element found by FindElementsByProvider stays highlighted.
        /// </summary>
        private static readonly TimeSpan HighlightDuration = TimeSpan.FromMilliseconds(2000);

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestProcessor"/> class.
        /// </summary>
        /// <param name="incomingSetup">Used for serialization of incoming setups.</param>
        /// <param name="outgoingSetup">Used for serialization of outgoing setups.</param>
        internal RequestProcessor(IActivitySetup incomingSetup, IActivitySetup outgoingSetup, ILogger logger)
        {
            // All three dependencies are required, so a null fails construction instead of the
            // first request.
            _incomingSetup = incomingSetup ?? throw new ArgumentNullException(nameof(incomingSetup));
            _outgoingSetup = outgoingSetup ?? throw new ArgumentNullException(nameof(outgoingSetup));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Process request.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <param name="cancellationToken">Token used to cancel request</param>
        /// <returns>The remote runtime response.</returns>
        public async Task<RemoteRuntimeResponse> ProcessAsync(object request, CancellationToken cancellationToken = default)
        {
            switch (request)
            {
                case ExecuteActivityRequest executeActivity:
                    // activity request is executed synchronously because it is not possible to execute multiple activity simultaneously
                    return RunActivity(executeActivity);

                case FindElementByXPathRequest findElementByXPath:
                    {
                        return await FindElement(findElementByXPath).ConfigureAwait(true);
                    }
                case FindElementsByXPathRequest findElementsByXPathRequest:
                    {
                        return await FindElements(findElementsByXPathRequest).ConfigureAwait(true);
                    }
                case StartElementSelectorRequest selectElement:
                    {
                        // A new selection starts only when none was started yet or the previous
                        // one has completed with a result or a fault; otherwise an "already
                        // active" error is returned.
                        if (_elementSelectorTask?.IsCompleted ?? true)
                        {
                            var provider = selectElement.GetVisualProvider();
                            if (provider != null)
                            {
                                // This runs only after the previous task completed, so the old
                                // source is disposed before a fresh one is created for this
                                // selection.
                                _elementSelectorCancellation?.Dispose();
                                _elementSelectorCancellation = new CancellationTokenSource();
                                // Task.Run unwraps the returned Task<XPathSettings>, so the stored
                                // task completes when the selector thread sets its result. The
                                // token is read from the field when the delegate runs.
                                _elementSelectorTask = Task.Run(() => SelectElementAsync(provider, selectElement.Options, _elementSelectorCancellation.Token));
                                // This returns before the selection finishes; the client polls
                                // with ping requests to get the XPath settings.
                                return CreateResponse<RemoteRuntimeResponse>();
                            }
                            _logger.Warn("Unknown provider");
                            return CreateExceptionResponse(new ArgumentException("Unknown_Provider"));
                        }
                        return CreateExceptionResponse(new InvalidOperationException("Element selector is already active."));
                    }

                case PingElementSelectorRequest pingElementSelectorRequest:
                    {
                        // A ping is answered whenever any selection has been started, including
                        // after it has finished.
                        if (_elementSelectorTask != null)
                        {
                            return ProcessPingRequest(pingElementSelectorRequest);
                        }
                        return CreateExceptionResponse(new InvalidOperationException("Element selector is not active."));
                    }

                // Unrecognized request types get an error response instead of an exception.
                default:
                    {
                        _logger.Info("Unknown type");
                        return CreateExceptionResponse(new ArgumentException("Unknown_Request"));
                    }
            }
        }

        /// <summary>
        /// Process and RunActivity.
        /// </summary>
        /// <param name="executeActivityRequest">request.</param>
        /// <returns>EvaluateActivityResponse.</returns>
        internal RemoteRuntimeResponse RunActivity(ExecuteActivityRequest executeActivityRequest) 
        {

            _logger.Info("Run activity");
            var response = CreateResponse<ExecuteActivityResponse>();
            var activity = executeActivityRequest.Activity;
            if (activity != null)
            {
                // Incoming setup and the secure-string conversion run before the try block. An
                // exception from either leaves this method instead of being stored on the
                // response.
                _incomingSetup.Setup(activity);
                ConvertStringToSecureString(executeActivityRequest.SecueStringToReplace, activity);
               
                try
                {
                    _logger.Info("Execute activity");
                    activity.Execute(executeActivityRequest.Option);
                    // Outgoing setup and returning the activity happen only when Execute succeeds;
                    // on failure the response carries just the exception.
                    _outgoingSetup.Setup(activity);
                    response.Activity = activity;
                }
                catch (Exception ex)
                {
                    _logger.Error($"Execute activity have error:{ex.ToString()}");
                    response.SetException(ex);
                }
              
            }
            else
            {
                _logger.Error("not have activity");
                // The string is the ArgumentNullException's parameter name, not its message.
                response.SetException(new ArgumentNullException("Activity_Not_Found"));
            }
            _logger.Info("End work with activity");
            return response;
        }

        internal async Task<RemoteRuntimeResponse> FindElement(FindElementByXPathRequest findElementByXPath)
        {
            _logger.Info("start find element");
            // A provider name and a non-empty XPath are both required; if either is missing, an
            // error response is returned before any provider is created.
            if (findElementByXPath.Provider == null || String.IsNullOrEmpty(findElementByXPath.XPath)) 
            {
                _logger.Error("haven't provider or Xpath");
                return CreateExceptionResponse(new ArgumentNullException("Unknown_Provider_Or_XPath"));
            }
         
            var visProvider=  findElementByXPath.GetVisualProvider();
            RemoteRuntimeResponse response;
            // A provider name that matches none of the known types gives null here, which becomes
            // an Unknown_Provider error.
            if (visProvider != null)
            {
                response = await FindElementByProvider(visProvider, findElementByXPath.XPath);
            }
            else
            {
                response = CreateExceptionResponse(new ArgumentException("Unknown_Provider"));
            }
            _logger.Info("end find element");
            return response;
        }
        internal async Task<RemoteRuntimeResponse> FindElementByProvider(IVisualProviderXPath provider, string xpath)
        {
            _logger.Info("start search element");
            var elementByXPathResponse = CreateResponse<FindElementByXPathResponse>();
            try
            {
                var element= await provider.GetElementByXPathAsync(xpath).ConfigureAwait(true);
                // Finding no match is not an error: the response comes back with Element unset and
                // no exception.
                if (element != null)
                {
                    elementByXPathResponse.Element = element.ToRemoteElement();
                }
            }
            catch (Exception ex)
            {
                // Provider failures are caught and carried in the response instead of propagating
                // to FindElement.
                elementByXPathResponse.ExceptionInfo = new ExceptionInfo(ex);
            }
            _logger.Info("end search element");
            return elementByXPathResponse;
        }

        internal async Task<RemoteRuntimeResponse> FindElements(FindElementsByXPathRequest findElementByXPath)
        {
            _logger.Info("start find element");
            // This uses the same validation and provider lookup as FindElement, but the result
            // lists every match.
            if (findElementByXPath.Provider == null || String.IsNullOrEmpty(findElementByXPath.XPath))
            {
                _logger.Error("haven't provider or Xpath");
                return CreateExceptionResponse(new ArgumentNullException("Unknown_Provider_Or_XPath"));
            }

            var visProvider = findElementByXPath.GetVisualProvider();
            RemoteRuntimeResponse response;
            if (visProvider != null)
            {
                response = await FindElementsByProvider(visProvider, findElementByXPath.XPath);
            }
            else
            {
                response = CreateExceptionResponse(new ArgumentException("Unknown_Provider"));
            }
            _logger.Info("end find element");
            return response;
        }

        internal async Task<RemoteRuntimeResponse> FindElementsByProvider(IVisualProviderXPath provider, string xpath)
        {
            _logger.Info("start search elements");
            var elementByXPathResponse = CreateResponse<FindElementsByXPathResponse>();
            try
            {

                
                // The provider's result is enumerated after the await. A null result or an
                // exception during enumeration ends up in ExceptionInfo, and the elements added so
                // far stay in the list.
                foreach (var element in  await provider.GetElementsByXPathAsync(xpath).ConfigureAwait(true))
                {
                    elementByXPathResponse.Elements.Add(element.ToRemoteElement());

                    // Each match is highlighted for HighlightDuration on the thread pool without
                    // being awaited. The response is returned while highlights may still be
                    // showing.
                    _ = Task.Run(() =>
                    {
                        try { element.Highlight(HighlightDuration); }
                        catch { /* don't worry if element is invalid we will see error later*/ }
                    });
                }

            }
            catch (Exception ex)
            {
                elementByXPathResponse.ExceptionInfo = new ExceptionInfo(ex);
            }
            _logger.Info("end search elements");
            return elementByXPathResponse;
        }

        /// <summary>
        /// Processes selector ping request.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <returns>Selector response.</returns>
        internal RemoteRuntimeResponse ProcessPingRequest(PingElementSelectorRequest request)
        {
            // A cancel ping only signals the token. The selection finishes on its own thread
            // later, and this ping reports whatever state the task is in now.
            if (request.IsCanceled)
            {
                _elementSelectorCancellation.Cancel();
            }

            var response = CreateResponse<PingElementSelectorResponse>();
            // While the task is still running, neither branch applies, so the response carries no
            // settings and IsCompleted is not set here.
            if (_elementSelectorTask.Status == TaskStatus.RanToCompletion)
            {
                response.XPathSettings = _elementSelectorTask.Result;
                response.IsCompleted = true;
            }
            else if (_elementSelectorTask.IsFaulted && _elementSelectorTask.Exception != null)
            {
                // Task.Exception is an AggregateException that wraps the selector thread's
                // failure.
                response.SetException(_elementSelectorTask.Exception);
                response.IsCompleted = true;
            }

            return response;
        }

        private Task<XPathSettings> SelectElementAsync(IVisualProvider provider, ElementSelectorOptions options, CancellationToken cancellationToken)
        {
            // The result is passed back through a TaskCompletionSource because the work runs on a
            // dedicated thread, not as a task.
            var completion = new TaskCompletionSource<XPathSettings>();
            var uiThread = new Thread(() =>
            {
                try
                {
                    using var highlighter = new ElementHighlighter();
                    // Because this check is inside the thread, a null provider faults the returned
                    // task instead of throwing to the caller.
                    var visualProvider = provider ?? throw new ArgumentNullException(nameof(provider));

                    EventHandler<IVisualElement> elementHighlighted = (s, e) =>
                    {
                        // Highlighting is skipped while the highlighter is on screen and the
                        // element's ProcessId property parses to the same value as
                        // highlighter.ProcessIdWindow.
                        if (highlighter.IsOnScreen &&
                            Int32.TryParse(e.GetProperty("ProcessId"), out var processId) &&
                            highlighter.ProcessIdWindow == processId)
                        {
                            return;
                        }

                        Rectangle? rect;
                        // DPI-aware bounds are preferred and unscaled bounds are the fallback; an
                        // element that offers neither is not highlighted.
                        if (e is IDpiAwareVisualElementBounds bounds)
                        {
                            rect = bounds.GetDpiAwareRectangle();
                        }
                        else if (e is IVisualElementBounds unscaleRectangle)
                        {
                            rect = unscaleRectangle.GetRectangle();
                        }
                        else
                        {
                            rect = null;
                        }

                        if (rect == null)
                        {
                            return;
                        }

                        // Resume is called before each Show, pairing with the Pause in
                        // highlightStopped.
                        highlighter.Resume();
                        highlighter.Show(rect.Value, e.GetProperty("ControlType") , 2000);


                    };
                    EventHandler highlightStopped = ( s,e) =>
                    {
                        highlighter.Pause();
                    };
                    // Holding the left Control key sets IgnoreSelection on the provider, and
                    // releasing it clears the flag; the right Control key has no effect.
                    KeyEventHandler keyDown = (s, e) =>
                    {
                        if (e.KeyCode == Keys.LControlKey)
                        {
                            visualProvider.IgnoreSelection = true;
                        }
                    };
                    KeyEventHandler keyUp = (s, e) =>
                    {
                        if (e.KeyCode == Keys.LControlKey)
                        {
                            visualProvider.IgnoreSelection = false;
                        }
                    };

                    // Providers without highlight events can still select elements, just without
                    // the on-screen highlight.
                    var visualProviderHighlightEvents = visualProvider as IVisualProviderHighlightEvents;
                    if (visualProviderHighlightEvents != null)
                    {
                        visualProviderHighlightEvents.ElementHighlighted += elementHighlighted;
                        visualProviderHighlightEvents.HighlightStopped += highlightStopped;
                    }

                    // The global keyboard hook exists only for this selection and is disposed when
                    // the selection ends.
                    using (var hook = Hook.GlobalEvents())
                    {
                        hook.KeyDown += keyDown;
                        hook.KeyUp += keyUp;
                        try
                        {
                            // This is cleared before each selection so a value left over from an
                            // earlier one does not carry over, for example when Control was still
                            // held as that selection ended.
                            visualProvider.IgnoreSelection = false;
                            _logger.Info("Start search");
                            // .Result blocks this dedicated thread until the provider finishes. A
                            // provider failure surfaces as an AggregateException and reaches the
                            // catch below.
                            var resultData = visualProvider.SelectElementAsync(options, cancellationToken).Result;
                            // A null selection result completes the task with null settings, which
                            // a ping reports as completed.
                            XPathSettings resultXPath = resultData != null ? provider.ConvertElementDataToXPath(resultData) : null;
                            _logger.Info("End search");
                            completion.TrySetResult(resultXPath);
                        }
                        finally
                        {
                            // Handlers are removed before the hook and then the highlighter are
                            // disposed, so late provider events cannot reach a disposed
                            // highlighter.
                            if (visualProviderHighlightEvents != null)
                            {
                                visualProviderHighlightEvents.HighlightStopped -= highlightStopped;
                                visualProviderHighlightEvents.ElementHighlighted -= elementHighlighted;
                            }
                            hook.KeyDown -= keyDown;
                            hook.KeyUp -= keyUp;
                        }
                    }
                }
                catch (Exception e)
                {
                    completion.TrySetException(e);
                }
            });

            // The thread uses a single-threaded apartment and runs as a background thread, so it
            // does not keep the process alive on exit.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Name = "Remote Executor Element Selector Thread";
            uiThread.Start();
            return completion.Task;
        }

        private static void ConvertStringToSecureString(Dictionary<string, string> propertyToReplace, Activity activity)
        {
            if (propertyToReplace == null)
            {
                return;
            }

            // Each key names a public property on the activity's runtime type, which is set to a
            // SecureString built from the plain value. Names with no such property are skipped.
            foreach (var propertyName in propertyToReplace.Keys)
            {
                var value = propertyToReplace[propertyName];
                // NetworkCredential serves only to turn the plain string into a SecureString; the
                // empty string fills the user name.
                var secureString = new NetworkCredential(string.Empty, value).SecurePassword;
                activity.GetType().GetProperty(propertyName)?.SetValue(activity, secureString);
            }
        }

        private static RemoteRuntimeResponse CreateExceptionResponse(Exception exception)
        {
            var response = CreateResponse<RemoteRuntimeResponse>();
            response.SetException(exception);
            return response;
        }

        /// <summary>
        /// The version is read once on first use and then cached for every response.
        /// </summary>
        private static readonly Lazy<Version> AssemblyVersionLazy = new Lazy<Version>(() => typeof(LoopRunner).Assembly.GetName().Version);

        /// <summary>
        /// Every response built here carries the same version, error responses included. T must be
        /// a RemoteMessageBase with a parameterless constructor.
        /// </summary>
        private static T CreateResponse<T>() where T : RemoteMessageBase, new()
        {
            var response = new T
            {
                // use RemoteExecutor version for Studio/RobotRuntime version
                Version = AssemblyVersionLazy.Value
            };
            return response;
        }
    }
}
