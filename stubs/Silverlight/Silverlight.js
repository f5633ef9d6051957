// Replacement of Microsoft's Silverlight.js helper with only what Default.html calls: createObject
// writes the plug-in's <object> markup into parentElement, and the browser creates the plug-in.
var Silverlight = {
    createObject: function (source, parentElement, id, properties, events) {
        parentElement.innerHTML = '<object id="' + id + '" type="application/x-silverlight-2">' +
            '<param name="source" value="' + source + '"/></object>';
    }
};
