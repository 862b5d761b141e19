// Stand-in for the ContentService node script, which is not in the tree: it speaks the host's stdio line protocol
// (BootstrapHost): JSON-RPC requests as "#rpc:<json>" lines on stdout, answers, callbacks ("#cb:") and input ("#in:")
// arrive on stdin and are echoed as plain log lines.
const readline = require('readline');
let id = 0;
const call = (method, ...params) => process.stdout.write('#rpc:' + JSON.stringify({ method, id: ++id, params }) + '\n');
readline.createInterface({ input: process.stdin }).on('line', line => console.log('received ' + line.trim()));
call('pong');
call('getConfiguration');
call('garmeVan.getVersion');
call('triggerReady', {});
setInterval(() => call('pong'), 30000);
