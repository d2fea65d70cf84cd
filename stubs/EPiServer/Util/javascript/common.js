// Stand-in for the CMS UI's common script (Util/javascript/common.js): only the functions of its EPi
// object that the project's own scripts call, plainly.
var EPi = window.EPi || {};

// Opens the address in a dialog window. A dialog returns a value by setting window.returnValue and
// closing itself; the value then goes to callback(returnValue, callbackArguments).
EPi.CreateDialog = function (url, callback, callbackArguments, dialogArguments, features) {
    features = features || {};
    var dialog = window.open(url, '_blank', 'width=' + (features.width || 500) + ',height=' + (features.height || 400) + ',scrollbars=' + (features.scrollbars || 'yes'));
    // Each page the dialog loads (it may post back) gets its close wrapped, so that its value is read before it closes.
    var watch = setInterval(function () {
        if (dialog.closed) {
            clearInterval(watch);
            return;
        }
        if (dialog.document.readyState !== 'complete' || dialog.close.byDialog) {
            return;
        }
        var close = dialog.close;
        dialog.dialogArguments = dialogArguments;
        dialog.close = function () {
            clearInterval(watch);
            if (callback) {
                callback(dialog.returnValue, callbackArguments);
            }
            close.call(dialog);
        };
        dialog.close.byDialog = true;
    }, 100);
    return dialog;
};

// Raises an event of the type on the node, as the browser does (for example 'change' after a value was set).
EPi.DispatchEvent = function (node, type) {
    var e = document.createEvent('HTMLEvents');
    e.initEvent(type, true, true);
    node.dispatchEvent(e);
};
