// Bridge of the question page to the app. The Android handler adds the object jsBridge to the page;
// where there is none (a plain browser) the messages go to the console.
if (typeof jsBridge === 'undefined') {
    var jsBridge = { invokeAction: function (message) { console.log(message); } };
}

// Sends "context:_:frageId:_:data", the form JSBridge splits with HybridWebView.JsInvokeSpliter.
// Links pass an empty frageId; they belong to the question on screen.
function invokeCSharpAction(context, frageId, data) {
    var frage = document.getElementById('FrageId');
    jsBridge.invokeAction(context + ':_:' + (frageId || (frage ? frage.value : '')) + ':_:' + (data === undefined ? '' : data));
}
