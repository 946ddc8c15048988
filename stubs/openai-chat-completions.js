// OpenAI chat completions API のスタンドイン (本物の API でもチャットモデルでもない)。
// 127.0.0.1 で POST /v1/chat/completions だけを受け、起動時に渡されたAPIキー以外は 401 (invalid_api_key) で断る。
// 応答の内容はユーザーメッセージから作り (モデル名の印を付けて返す)、usage は送られた文字数から数える。
// 起動: node stubs/openai-chat-completions.js <ポート> <受け付けるAPIキー>...
'use strict';
const http = require('http');

function errorBody(message, code) {
    return { error: { message: message, type: 'invalid_request_error', param: null, code: code } };
}

function completion(request) {
    const messages = Array.isArray(request.messages) ? request.messages : [];
    const userText = messages.filter(m => m.role === 'user').map(m => String(m.content)).join('\n');
    const content = '[' + request.model + '] ' + userText;
    const promptTokens = messages.reduce((n, m) => n + Array.from(String(m.content)).length, 0);
    const completionTokens = Array.from(content).length;
    return {
        id: 'chatcmpl-' + Date.now().toString(36),
        object: 'chat.completion',
        created: Math.floor(Date.now() / 1000),
        model: request.model,
        choices: [{ index: 0, message: { role: 'assistant', content: content }, finish_reason: 'stop' }],
        usage: { prompt_tokens: promptTokens, completion_tokens: completionTokens, total_tokens: promptTokens + completionTokens }
    };
}

function start(port, keys) {
    const server = http.createServer((req, res) => {
        const send = (status, body) => {
            // ページ (origin は null) から呼べるよう、本物の API と同じく CORS を許す
            res.writeHead(status, {
                'Content-Type': 'application/json',
                'Access-Control-Allow-Origin': '*',
                'Access-Control-Allow-Headers': 'Authorization, Content-Type',
                'Access-Control-Allow-Methods': 'POST, OPTIONS'
            });
            res.end(body === undefined ? '' : JSON.stringify(body));
        };
        if (req.method === 'OPTIONS') return send(204);
        if (req.method !== 'POST' || req.url !== '/v1/chat/completions') {
            return send(404, errorBody('Invalid URL (' + req.method + ' ' + req.url + ')', null));
        }
        let raw = '';
        req.setEncoding('utf8');
        req.on('data', chunk => { raw += chunk; });
        req.on('end', () => {
            const key = (req.headers.authorization || '').replace(/^Bearer /, '');
            if (!keys.includes(key)) {
                return send(401, errorBody('Incorrect API key provided: ' + key + '.', 'invalid_api_key'));
            }
            let request;
            try {
                request = JSON.parse(raw);
            } catch (e) {
                return send(400, errorBody('We could not parse the JSON body of your request.', null));
            }
            send(200, completion(request));
        });
    });
    return new Promise(resolve => server.listen(port, '127.0.0.1', () => resolve(server)));
}

module.exports = { start };

if (require.main === module) {
    const [port, ...keys] = process.argv.slice(2);
    start(Number(port) || 0, keys).then(server => {
        console.log('listening on http://127.0.0.1:' + server.address().port + '/v1/chat/completions');
    });
}
