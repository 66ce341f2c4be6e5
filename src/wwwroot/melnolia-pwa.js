// The browser side of PWAService: it answers the service's IJSRuntime calls and reports the
// browser's events to the service's [JSInvokable] handlers.
(() => {
    window.MelnoLiaPWA = {
        installEvent: null,
        registration: null,

        async initialize(dotNetRef, options) {
            if (options.showInstallPrompt) {
                window.addEventListener('beforeinstallprompt', event => {
                    // Keeping the event in place of the browser's own install UI lets InstallPrompt show it.
                    event.preventDefault();
                    this.installEvent = event;
                    dotNetRef.invokeMethodAsync('OnInstallPromptAvailable');
                });
            }
            window.addEventListener('appinstalled', () => {
                this.installEvent = null;
                dotNetRef.invokeMethodAsync('OnAppInstalled');
            });
            window.addEventListener('offline', () => dotNetRef.invokeMethodAsync('OnAppOffline'));
            window.addEventListener('online', () => dotNetRef.invokeMethodAsync('OnAppOnline'));
            await applyManifest(options);
            if (options.enableOfflineSupport) {
                // Changed strategies change the worker's URL, which makes a new worker.
                const strategies = new URLSearchParams({
                    navigation: options.navigationCacheStrategy,
                    api: options.apiCacheStrategy,
                    asset: options.assetCacheStrategy
                });
                this.registration = await navigator.serviceWorker.register('service-worker.js?' + strategies);
                if (options.enableAutoUpdates) {
                    this.registration.addEventListener('updatefound', () => {
                        const worker = this.registration.installing;
                        worker.addEventListener('statechange', () => {
                            // With no controller this is the first worker, which takes over by itself.
                            if (worker.state === 'installed' && navigator.serviceWorker.controller) {
                                this.applyUpdates();
                            }
                        });
                    });
                }
            }
        },

        async installApp() {
            const event = this.installEvent;
            if (!event) {
                return false;
            }
            // A kept event can show its prompt only once.
            this.installEvent = null;
            await event.prompt();
            return (await event.userChoice).outcome === 'accepted';
        },

        async checkForUpdates() {
            if (!this.registration) {
                return false;
            }
            await this.registration.update();
            return Boolean(this.registration.waiting || this.registration.installing);
        },

        applyUpdates() {
            const waiting = this.registration?.waiting;
            if (waiting) {
                navigator.serviceWorker.addEventListener('controllerchange', () => location.reload(), { once: true });
                waiting.postMessage('skipWaiting');
            }
        }
    };

    function headElement(tag, attribute, value) {
        let element = document.head.querySelector(`${tag}[${attribute}="${value}"]`);
        if (!element) {
            element = document.createElement(tag);
            element.setAttribute(attribute, value);
            document.head.appendChild(element);
        }
        return element;
    }

    async function applyManifest(options) {
        headElement('meta', 'name', 'theme-color').content = options.themeColor;
        const link = headElement('link', 'rel', 'manifest');
        const base = link.href;
        const existing = base ? await (await fetch(base)).json() : {};
        // The manifest moves to a blob: URL, which has no base of its own, so its URLs are made absolute.
        const icons = (existing.icons || []).map(icon => ({ ...icon, src: new URL(icon.src, base).href }));
        const manifest = {
            ...existing,
            icons,
            name: options.appName,
            short_name: options.shortName,
            description: options.description,
            theme_color: options.themeColor,
            background_color: options.backgroundColor,
            start_url: new URL(options.startUrl, document.baseURI).href,
            scope: new URL(options.scope, document.baseURI).href,
            display: options.display
        };
        link.href = URL.createObjectURL(new Blob([JSON.stringify(manifest)], { type: 'application/manifest+json' }));
    }
})();
